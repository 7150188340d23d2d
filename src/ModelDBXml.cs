/*
 * Loads the model catalogue from Config/ModelDB.xml into a list of body parts, each with its
 * options, and a dictionary of weapon entries keyed by model file name. The load runs once, on the
 * first read of BodyParts or Weapons, and every lookup helper goes through those getters, so it
 * never sees the collections before they are filled. Element order in the XML matters: each
 * BodyPartOption is attached to the BodyPart element read most recently. A weapon whose entry
 * cannot be built is logged, reported in a message box and skipped, and loading goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.IO;
using System.Windows.Forms;

namespace BrikWars
{
    public static class ModelDBXml
    {
        /// <summary>
        /// Only the two getters set this flag, after Load returns. A direct call to Load leaves it
        /// false, so the next getter access reads the file again and replaces both collections.
        /// </summary>
        private static bool Loaded = false;
        private static List<BodyPart> _bodyparts;
        private static Dictionary<string, WeaponInfo> _weapons;
        public static List<BodyPart> BodyParts
        {
            get
            {
                if (!Loaded)
                {
                    Load();
                    Loaded = true;
                }
                return _bodyparts;
            }
        }
        public static Dictionary<string, WeaponInfo> Weapons
        {
            get
            {
                if (!Loaded)
                {
                    Load();
                    Loaded = true;
                }
                return _weapons;
            }
        }

        public static void Load()
        {
            // The path is relative to the process's current working directory. A null XmlResolver
            // stops the reader from fetching external resources that the document refers to.
            XmlTextReader reader = new XmlTextReader("Config/ModelDB.xml");
            reader.XmlResolver = null;

            _bodyparts = new List<BodyPart>();
            _weapons = new Dictionary<string, WeaponInfo>();
            
            while (reader.Read())
            {
                // MoveToContent skips whitespace, comments and processing instructions, so the
                // Name checks below only see real nodes.
                reader.MoveToContent();
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Element names are compared case-sensitively, and unknown elements such as
                    // any enclosing root are ignored.
                    if (reader.Name.Equals("BodyPart"))
                    {
                        //<BodyPart name="Head">
                        string name = reader.GetAttribute("name");
                        _bodyparts.Add(new BodyPart(name));
                    }
                    else if (reader.Name.Equals("BodyPartOption"))
                    {
                        //<BodyPartOption name="A" file="Head_a.X"/>
                        string name = reader.GetAttribute("name");
                        string file = reader.GetAttribute("file");
                        // The option goes to the last BodyPart in the list. An option that comes
                        // before any BodyPart gives index -1, and that throws out of Load.
                        _bodyparts[_bodyparts.Count - 1].Options.Add(new BodyPartOption(name, file));
                    }
                    else if (reader.Name.Equals("Weapon"))
                    {
                        //<Weapon name="Pistol" file="Pistol.X" class="Pistol"/>
                        string fullname = reader.GetAttribute("name");
                        string file = reader.GetAttribute("file");
                        string cls = reader.GetAttribute("class");
                        string sound = reader.GetAttribute("sound");
                        // Anything thrown by the class lookup or by Add lands in the catch. A
                        // second weapon with the same file therefore also fails on Add and gets
                        // the same message box.
                        try
                        {
                            Weapon w = ItemStatsDB.WeaponTypes[cls];
                            // The key is the model file, not the display name. WeaponByName has to
                            // scan the values to find a weapon by name.
                            _weapons.Add(file, new WeaponInfo(fullname, file, w, sound));
                        }
                        catch (Exception e) {
                            DebugLog.Write(e);
                            MessageBox.Show("Unable to find weapon definition for:"+cls);
                        }
                        
                    }
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Linear scan in file order. It returns the first part whose name matches exactly, or null
        /// when none does.
        /// </summary>
        public static BodyPart BodyPart(string partName)
        {
            for (int i = 0; i < BodyParts.Count; i++)
            {
                BodyPart bp = BodyParts[i];
                if (bp.Name.Equals(partName))
                    return bp;
            }
            return null;
        }

        /// <summary>
        /// Matches on the display Name, not the File key, and returns null if nothing matches.
        /// </summary>
        public static WeaponInfo WeaponByName(string partName)
        {
            foreach (WeaponInfo wi in Weapons.Values)
            {
                if (wi.Name.Equals(partName))
                    return wi;
            }
            return null;
        }

        public static WeaponInfo DefaultWeapon()
        {
            // First() throws InvalidOperationException when no weapon loaded.
            return Weapons.Values.First();
        }
    }

    public class BodyPart
    {
        public string Name;
        /// <summary>
        /// Load fills this in the order the options appear in the file.
        /// </summary>
        public List<BodyPartOption> Options = new List<BodyPartOption>();
        public BodyPart(string name)
        {
            Name = name;
        }
    }

    public class BodyPartOption
    {
        public string Name;
        public string File;
        public BodyPartOption(string name, string file)
        {
            Name = name;
            File = file;
        }
    }
    public class WeaponInfo
    {
        public string Name;
        public string File;
        public Weapon Weapon;
        public string Sound;
        public WeaponInfo(string name, string file, Weapon weapon, string sound)
        {
            Name = name;
            File = file;
            Weapon = weapon;
            Sound = sound;
        }
    }
}
