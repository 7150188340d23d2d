using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;

namespace BrikWars
{
    /// <summary>
    /// The terrain textures a quad can be painted with, read from Config/TerrainDB.xml
    /// </summary>
    public static class TerrainDB
    {
        /// <summary>
        /// Keyed by the file attribute; null until Load has run.
        /// </summary>
        public static Dictionary<string, TerrainInfo> TerrainTypes;

        public static void Load(BrikWars game)
        {
            XmlTextReader xmlReader = new XmlTextReader("Config/TerrainDB.xml");
            // With no resolver, DTDs and external entities referenced by the file are not fetched.
            xmlReader.XmlResolver = null;
            // Built locally and published only at the end, so a failed load leaves the previous
            // table in place.
            Dictionary<string, TerrainInfo> terrainTypes = new Dictionary<string, TerrainInfo>();

            while (xmlReader.Read())
            {
                xmlReader.MoveToContent();
                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.Equals("Terrain"))
                {
                    //<Terrain file="grass" texture="Textures/grass" bumpmap="Textures/noise_bump" alpha="1"/>
                    TerrainInfo info = new TerrainInfo();
                    info.Filename = xmlReader.GetAttribute("file");
                    info.Texture = game.Content.Load<Texture2D>(xmlReader.GetAttribute("texture"));
                    info.BumpMap = game.Content.Load<Texture2D>(xmlReader.GetAttribute("bumpmap"));
                    // Invariant culture, so "0.5" parses the same under any locale. A missing
                    // attribute makes float.Parse throw.
                    info.Alpha = float.Parse(xmlReader.GetAttribute("alpha"), CultureInfo.InvariantCulture);
                    // A repeated file name throws ArgumentException.
                    terrainTypes.Add(info.Filename, info);
                }
            }
            xmlReader.Close();
            TerrainTypes = terrainTypes;
        }
    }

    public class TerrainInfo
    {
        public string Filename;
        public Texture2D Texture;
        public Texture2D BumpMap;
        public float Alpha;
    }
}
