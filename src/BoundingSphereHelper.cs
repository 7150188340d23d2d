using Microsoft.Xna.Framework;

namespace BrikWars
{
    public static class BoundingSphereHelper
    {
        /// <summary>
        /// Merge two spheres; an empty sphere (radius 0) adds nothing, so the origin is not pulled in
        /// </summary>
        public static BoundingSphere CreateMerged(BoundingSphere original, BoundingSphere additional)
        {
            // A radius of 0 or below counts as empty; when both spheres are empty, the additional
            // one is returned.
            if (original.Radius <= 0)
            {
                return additional;
            }
            if (additional.Radius <= 0)
            {
                return original;
            }
            return BoundingSphere.CreateMerged(original, additional);
        }
    }
}
