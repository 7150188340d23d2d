// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Content and .Audio): assets read from
// <RootDirectory>/<asset>.xnb in this stand-in's own plain format, not XNA's compiled one:
//   Texture2D, SoundEffect, Effect: any file (blank placeholders are empty): a white texture, a silent
//     sound, an effect that draws nothing;
//   SpriteFont: one line "<family> <size in pixels>";
//   Model: a line a mesh, "<name> <minX> <minY> <minZ> <maxX> <maxY> <maxZ>", loaded as a box mesh.
// Left out: XNA's .xnb readers, content pipelines and asset disposal.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message)
            : base(message)
        {
        }
    }

    public class ContentManager : IDisposable
    {
        private readonly Dictionary<string, object> loaded = new Dictionary<string, object>();

        public ContentManager(IServiceProvider serviceProvider)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = "";
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        // The same object for the same asset until Unload.
        public virtual T Load<T>(string assetName)
        {
            object asset;
            if (!loaded.TryGetValue(assetName, out asset))
            {
                asset = ReadAsset<T>(assetName, null);
                loaded.Add(assetName, asset);
            }
            return (T)asset;
        }

        // A new object on every call.
        protected T ReadAsset<T>(string assetName, Action<IDisposable> recordDisposableObject)
        {
            string file = Path.Combine(RootDirectory, assetName + ".xnb");
            if (!File.Exists(file))
            {
                throw new ContentLoadException("File not found: " + file);
            }
            string[] lines = File.ReadAllLines(file).Where(l => l.Trim().Length > 0).ToArray();
            object asset;
            if (typeof(T) == typeof(Texture2D))
            {
                asset = new Texture2D(null, 1, 1);
            }
            else if (typeof(T) == typeof(SoundEffect))
            {
                asset = new SoundEffect();
            }
            else if (typeof(T) == typeof(Effect))
            {
                asset = new Effect();
            }
            else if (typeof(T) == typeof(SpriteFont))
            {
                string line = lines[0].Trim();
                int split = line.LastIndexOf(' ');
                asset = new SpriteFont(line.Substring(0, split), float.Parse(line.Substring(split + 1), CultureInfo.InvariantCulture));
            }
            else if (typeof(T) == typeof(Model))
            {
                List<ModelMesh> meshes = new List<ModelMesh>();
                foreach (string line in lines)
                {
                    string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    float[] v = f.Skip(1).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                    meshes.Add(new ModelMesh(f[0], new Vector3(v[0], v[1], v[2]), new Vector3(v[3], v[4], v[5])));
                }
                asset = new Model(meshes);
            }
            else
            {
                throw new ContentLoadException("Unsupported asset type: " + typeof(T).Name);
            }
            return (T)asset;
        }

        public virtual void Unload()
        {
            loaded.Clear();
        }

        public void Dispose()
        {
            Unload();
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    // Silent: sound output is left out.
    public class SoundEffect
    {
        internal SoundEffect()
        {
        }

        public bool Play()
        {
            return true;
        }
    }
}
