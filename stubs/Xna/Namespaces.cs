// Stand-in for XNA 3.1: BrikWars names these namespaces in its usings and calls nothing in them, so
// each holds one empty internal type only to exist.
namespace Microsoft.Xna.Framework.GamerServices { internal static class Namespace { } }
namespace Microsoft.Xna.Framework.Media { internal static class Namespace { } }
namespace Microsoft.Xna.Framework.Net { internal static class Namespace { } }
namespace Microsoft.Xna.Framework.Storage { internal static class Namespace { } }
