/*
 * Holds the game's unit, weapon and construct weapon statistics, read from Config/ItemStats.xml
 * into three dictionaries keyed by type name. The first read of any of the three properties runs
 * Load and sets one shared flag, so a single read fills all of them. MinifigType and Weapon are
 * plain records of the parsed attributes, with every value but cost kept as text.
 */
using System.Collections.Generic;
using System.Xml;

namespace BrikWars
{
    public class ItemStatsDB
    {
        /// <summary>
        /// Shared by all three properties. Load itself does not set it, so a direct call to Load
        /// followed by a property read loads the file a second time.
        /// </summary>
        private static bool Loaded = false;

        private static Dictionary<string, MinifigType> _unitTypes;
        public static Dictionary<string, MinifigType> UnitTypes
        {
            get
            {
                if (!Loaded)
                {
                    Load();
                    Loaded = true;
                }
                return _unitTypes;
            }
        }

        private static Dictionary<string, Weapon> _weaponTypes;
        public static Dictionary<string, Weapon> WeaponTypes
        {
            get
            {
                if (!Loaded)
                {
                    Load();
                    Loaded = true;
                }
                return _weaponTypes;
            }
        }

        private static Dictionary<string, Weapon> _constructWeaponTypes;
        public static Dictionary<string, Weapon> ConstructWeaponTypes
        {
            get
            {
                if (!Loaded)
                {
                    Load();
                    Loaded = true;
                }
                return _constructWeaponTypes;
            }
        }

        /// <summary>
        /// Replaces all three dictionaries with empty ones, then reads the file element by element,
        /// dispatching on the element name and ignoring any other element. A repeated type within
        /// one category makes Dictionary.Add throw, and a missing or non-numeric cost makes
        /// int.Parse throw.
        /// </summary>
        public static void Load()
        {
            XmlTextReader xmlReader = new XmlTextReader("Config/ItemStats.xml");
            // With no resolver, external DTDs and entities are not fetched.
            xmlReader.XmlResolver = null;
            _unitTypes = new Dictionary<string, MinifigType>();
            _weaponTypes = new Dictionary<string, Weapon>();
            _constructWeaponTypes = new Dictionary<string, Weapon>();

            while (xmlReader.Read())
            {
                xmlReader.MoveToContent();
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    if (xmlReader.Name.Equals("Unit"))
                    {
                        string type = xmlReader.GetAttribute("type");
                        string skill = xmlReader.GetAttribute("skill");
                        string move = xmlReader.GetAttribute("move");
                        string armour = xmlReader.GetAttribute("armour");
                        int cost = int.Parse(xmlReader.GetAttribute("cost"));
                        MinifigType unitType = new MinifigType(type, skill, move, armour, cost);
                        _unitTypes.Add(type, unitType);
                    }
                    else if (xmlReader.Name.Equals("Weapon"))
                    {
                        string type = xmlReader.GetAttribute("type");
                        string skill = xmlReader.GetAttribute("skill");
                        string range = xmlReader.GetAttribute("range");
                        // A close-combat range of CC is stored as the text of Weapon.CC, so the
                        // range becomes "2" and every range string stays numeric.
                        if (range.Equals("CC"))
                        {
                            range = Weapon.CC.ToString();
                        }
                        string damage = xmlReader.GetAttribute("damage");
                        int cost = int.Parse(xmlReader.GetAttribute("cost"));
                        Weapon weaponType = new Weapon(type, skill, range, damage, cost);
                        _weaponTypes.Add(type, weaponType);
                    }
                    else if (xmlReader.Name.Equals("ConstructWeapon"))
                    {
                        string type = xmlReader.GetAttribute("type");
                        string skill = xmlReader.GetAttribute("skill");
                        string range = xmlReader.GetAttribute("range");
                        if (range.Equals("CC"))
                        {
                            range = Weapon.CC.ToString();
                        }
                        string damage = xmlReader.GetAttribute("damage");
                        int cost = int.Parse(xmlReader.GetAttribute("cost"));
                        Weapon weaponType = new Weapon(type, skill, range, damage, cost);
                        _constructWeaponTypes.Add(type, weaponType);
                    }
                }
            }
            xmlReader.Close();
        }
    }
    public class MinifigType
    {
        public string UnitType;
        public string Skill;
        public string Move;
        public string Armour;
        /// <summary>
        /// Parsed from the cost attribute, unlike the other fields, which keep the raw attribute
        /// text.
        /// </summary>
        public int CP;

        public MinifigType(string figType, string skill, string move, string armour, int cost)
        {
            UnitType = figType;
            Skill = skill;
            Move = move;
            Armour = armour;
            CP = cost;
        }
    }
    public class Weapon
    {
        /// <summary>
        /// Numeric range that a CC range in the stats file is converted to.
        /// </summary>
        public const int CC = 2;
        public string Type;
        public string Skill;
        public string Range;
        public string Damage;
        public int CP;

        public Weapon(string type, string skill, string range, string damage, int cost)
        {
            Type = type;
            Skill = skill;
            Range = range;
            Damage = damage;
            CP = cost;
        }
    }
}
