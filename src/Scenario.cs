/*
 * Describes a playable map: its terrain, one start rectangle per player number and a background
 * colour. A scenario can be read from and written to Config/<name>.xml, or packed to and unpacked
 * from a byte array in a fixed binary order. Loading terrain creates a Terrain, fills it from
 * packed text and adds it to the game's components, and EndScenario removes it again. The
 * remaining methods forward enabling and drawing to the terrain, so a load or unpack has to have
 * created it first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml;

namespace BrikWars
{
    public class Scenario
    {
        public Terrain Terrain;
        /// <summary>
        /// Keyed by player number, so each player has at most one start area.
        /// </summary>
        public Dictionary<int, Rectangle> startPoints = new Dictionary<int, Rectangle>();
        public Color BackgroundColor;

        private BrikWars BWGame;
        private Camera Camera;

        public string ScenarioFile;

        public Scenario(BrikWars brikwars, Camera camera)
        {
            BWGame = brikwars;
            this.Camera = camera;
        }
        public Scenario(BrikWars brikwars, Camera camera, byte[] buffer)
        {
            BWGame = brikwars;
            this.Camera = camera;
            UnPack(buffer);
        }
        public Scenario(BrikWars brikwars, Camera camera, string fileName)
        {
            BWGame = brikwars;
            this.Camera = camera;
            ScenarioFile = fileName;
            LoadFromXML();
        }
        /// <summary>
        /// Elements may come in any order: terrain builds the Terrain, each start adds one player's
        /// rectangle, and background sets the colour. A start entry that fails to parse or repeats
        /// a player is logged and skipped, while bad background numbers throw.
        /// </summary>
        public void LoadFromXML()
        {
            XmlTextReader xmlReader = new XmlTextReader("Config/" + ScenarioFile + ".xml");
            xmlReader.XmlResolver = null;
            while (xmlReader.Read())
            {
                xmlReader.MoveToContent();
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name.Equals("terrain"))
                    {
                        string terrainInfo = xmlReader.GetAttribute("terrain");
                        UpdateTerrain(terrainInfo);
                    }
                    else if (xmlReader.Name.Equals("start"))
                    {
                        try
                        {
                            int player = Int32.Parse(xmlReader.GetAttribute("player"));
                            int x = Int32.Parse(xmlReader.GetAttribute("x"));
                            int y = Int32.Parse(xmlReader.GetAttribute("y"));
                            int width = Int32.Parse(xmlReader.GetAttribute("width"));
                            int height = Int32.Parse(xmlReader.GetAttribute("height"));
                            Rectangle rec = new Rectangle(x, y, width, height);
                            startPoints.Add(player, rec);
                        }
                        catch (Exception ex)
                        {
                            DebugLog.Write(ex);
                        }
                    }
                    else if (xmlReader.Name.Equals("background"))
                    {
                        // Components are 0 to 255 in the file and scaled to 0 to 1, so 128 becomes
                        // about 0.502.
                        float r = Int32.Parse(xmlReader.GetAttribute("r")) / 255f;
                        float g = Int32.Parse(xmlReader.GetAttribute("g")) / 255f;
                        float b = Int32.Parse(xmlReader.GetAttribute("b")) / 255f;
                        BackgroundColor = new Color(r, g, b);
                    }
                }
            }
            xmlReader.Close();
        }

        /// <summary>
        /// Writes the same three element kinds that LoadFromXML reads, with colour as byte values,
        /// so a saved file loads back to the same values.
        /// </summary>
        public void SaveToXML()
        {
            XmlTextWriter xmlWriter = new XmlTextWriter("Config/" + ScenarioFile + ".xml", null);

            xmlWriter.WriteStartElement("scenario");

            xmlWriter.WriteStartElement("terrain");
            string terrainInfo = Terrain.Pack();
            xmlWriter.WriteAttributeString("terrain", terrainInfo);
            xmlWriter.WriteEndElement();

            foreach (KeyValuePair<int, Rectangle> kv in startPoints)
            {
                xmlWriter.WriteStartElement("start");
                xmlWriter.WriteAttributeString("player", kv.Key.ToString());
                xmlWriter.WriteAttributeString("x", kv.Value.X.ToString());
                xmlWriter.WriteAttributeString("y", kv.Value.Y.ToString());
                xmlWriter.WriteAttributeString("width", kv.Value.Width.ToString());
                xmlWriter.WriteAttributeString("height", kv.Value.Height.ToString());
                xmlWriter.WriteEndElement();
            }

            xmlWriter.WriteStartElement("background");
            xmlWriter.WriteAttributeString("r", BackgroundColor.R.ToString());
            xmlWriter.WriteAttributeString("g", BackgroundColor.G.ToString());
            xmlWriter.WriteAttributeString("b", BackgroundColor.B.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
            xmlWriter.Close();
        }
        /// <summary>
        /// The terrain is unpacked before it joins the game's components, and the starting camera
        /// is set last.
        /// </summary>
        private void UpdateTerrain(string packedInfo)
        {
            Terrain = new Terrain(BWGame, Camera);
            Terrain.Unpack(packedInfo);
            BWGame.Components.Add(this.Terrain);
            Terrain.SetStartingCamera();
        }
        public void EndScenario()
        {
            BWGame.Components.Remove(Terrain);
        }

        /// <summary>
        /// Layout: the packed terrain string with BinaryWriter's length prefix, an int count, five
        /// ints per start point (player, x, y, width, height), then three colour bytes. Two start
        /// points add 4 + 40 + 3 bytes after the string.
        /// </summary>
        public byte[] Pack()
        {
            MemoryStream output = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(output);
            writer.Write(Terrain.Pack());
            writer.Write(startPoints.Count);
            foreach (KeyValuePair<int, Rectangle> kv in startPoints)
            {
                writer.Write(kv.Key);
                writer.Write(kv.Value.X);
                writer.Write(kv.Value.Y);
                writer.Write(kv.Value.Width);
                writer.Write(kv.Value.Height);
            }
            writer.Write(BackgroundColor.R);
            writer.Write(BackgroundColor.G);
            writer.Write(BackgroundColor.B);
            return output.ToArray();
        }
        /// <summary>
        /// Reads the Pack layout in exactly the same order. Start points are added to the existing
        /// dictionary, so a repeated player number throws, and a buffer shorter than the layout
        /// makes the reader throw.
        /// </summary>
        public void UnPack(byte[] buffer)
        {
            MemoryStream input = new MemoryStream(buffer);
            BinaryReader reader = new BinaryReader(input);

            string terrainInfo = reader.ReadString();
            UpdateTerrain(terrainInfo);

            int player, x, y, width, height;
            int count = reader.ReadInt32();
            for (int c = 0; c < count; c++)
            {
                player = reader.ReadInt32();
                x = reader.ReadInt32();
                y = reader.ReadInt32();
                width = reader.ReadInt32();
                height = reader.ReadInt32();
                Rectangle r = new Rectangle(x, y, width, height);
                startPoints.Add(player, r);
            }
            byte red = reader.ReadByte();
            byte green = reader.ReadByte();
            byte blue = reader.ReadByte();
            BackgroundColor = new Color(red, green, blue);
        }

        /// <summary>
        /// Terrain has to exist, from a load or an unpack, before this and the drawing calls.
        /// </summary>
        public void OnEnabled(bool enabled)
        {
            Terrain.Enabled = enabled;
        }
        public void StartDraw()
        {
            Terrain.ResetBuffer();
        }
        public void DrawScene(GameTime gameTime, bool drawtextures, float alpha)
        {
            Terrain.DrawScene(gameTime, drawtextures, alpha);
        }
    }
}
