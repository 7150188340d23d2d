/*
 * An army holds the units a player fields, totals their cost and reports whether any minifig still
 * stands. To save, each unit is copied into plain serializable records: name, type, weapon, each
 * part's model file and colour, and for constructs a map from mesh index to component.
 * BinaryFormatter then writes that snapshot to a .bwa file or a byte array. To load, the snapshot
 * is read back through a binder that admits a fixed set of types, and fresh unit objects are built
 * into this army in place of the units it held.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;

namespace BrikWars
{
    public class Army
    {
        public string Name;
        public BrikWars Game;
        public AI AI;
        public List<BrickGroup> Units = new List<BrickGroup>();

        public Microsoft.Xna.Framework.Graphics.Color ColorTint = Microsoft.Xna.Framework.Graphics.Color.White;

        public Army(BrikWars game)
        {
            Game = game;
        }

        /// <summary>
        /// Sums each unit's Cost; an army with no units costs 0.
        /// </summary>
        public int Cost()
        {
            int count = 0;
            foreach(BrickGroup u in Units)
            {
                count += u.Cost;
            }
            return count;
        }

        /// <summary>
        /// Only minifigs count, so an army left with just constructs, or with no units at all, is
        /// reported dead even if a construct still has hit points.
        /// </summary>
        public bool IsAlive()
        {
            bool alive = false;
            foreach(BrickGroup u in Units)
            {
                if(u.UnitType == BrickGroup.UNIT_Minifig)
                {
                    //if Minifig
                    if(u.HitPoints > 0)
                    {
                        alive = true;
                    }
                }
            }
            return alive;
        }

        /// <summary>
        /// A snapshot of an army made only of strings, ints, colours and enum values instead of
        /// live game objects, so it can pass through BinaryFormatter and be rebuilt later.
        /// </summary>
        [Serializable]
        private class ArmyData
        {
            public ArmyData() { }

            private string Name;
            private List<UnitData> Units = new List<UnitData>();

            public ArmyData(Army army)
            {
                this.Name = army.Name;

                UnitData data;
                foreach (BrickGroup unit in army.Units)
                {
                    data = new UnitData();
                    data.UnitType = unit.UnitType;
                    data.Name = unit.Name;

                    // Each brick slot is stored under its key with its model file and tint, so
                    // Unpack can call SetModel with the same key and reapply the colour.
                    foreach(string part in unit.Bricks.Keys)
                    {
                        ModelComponent mc = unit.Bricks[part];
                        ModelPartData pdata = new ModelPartData();
                        pdata.Color = mc.ColorTint;
                        pdata.ModelFile = mc.ModelName;
                        data.ModelParts.Add(part, pdata);
                    }

                    if (unit.UnitType == BrickGroup.UNIT_Minifig)
                    {
                        Minifig m = (Minifig)unit;
                        // The stats type name is kept so ItemStatsDB can look it up again on load.
                        data.Type = m.Type.UnitType;
                        data.Weapon = m.WeaponType; 
                    }
                    if (unit.UnitType == BrickGroup.UNIT_Construct)
                    {
                        Construct c = (Construct)unit;
                        data.Weapon = c.WeaponType;
                        // Components are keyed by ModelMesh objects, which cannot be saved, so the
                        // mesh's position in the construct model's Meshes list is stored instead.
                        // Loading maps it back by that index, so the model must then have the same
                        // mesh order.
                        foreach (KeyValuePair<Microsoft.Xna.Framework.Graphics.ModelMesh, Construct.ComponentType> kvp in c.Components)
                        {
                            data.Components.Add(c.ConstructModel.Model.Meshes.IndexOf(kvp.Key), kvp.Value);
                        }
                    }
                    this.Units.Add(data);
                }
            }

            /// <summary>
            /// The army's list is emptied first; each record then becomes a new Minifig or
            /// Construct, gets its brick models and tints, and for constructs its weapon and
            /// component map. A record of another unit type throws, and the army keeps only the
            /// units added so far.
            /// </summary>
            public void Unpack(Army army, BrikWars game, Terrain terrain, Camera minifigCamera, Camera constructCamera)
            {
                army.Units.Clear();
                army.Name = this.Name;

                BrickGroup unit;

                string unitName;
                string unitType;
                MinifigType type;
                string weapon;
                ModelPartData pdata;
                string weaponType;

                Construct c;
                foreach(UnitData data in Units)
                { 
                    unitName = data.Name;
                    switch (data.UnitType)
                    {
                        case BrickGroup.UNIT_Minifig:
                            unitType = data.Type;
                            // The stats type must exist in ItemStatsDB.UnitTypes, or the
                            // dictionary lookup throws.
                            type = ItemStatsDB.UnitTypes[unitType];
                            unit = new Minifig(army, type, unitName, game, terrain, minifigCamera);
                            // The minifig's weapon comes from the model file of its "Weapon" part
                            // rather than from the stored Weapon string, so a minifig record
                            // without that part throws here.
                            weapon = data.ModelParts["Weapon"].ModelFile;
                            ((Minifig)unit).SetWeapon(ModelDBXml.Weapons[weapon]);
                            break;
                        case BrickGroup.UNIT_Construct:
                            unit = new Construct(army,game, terrain, constructCamera, unitName);
                            break;
                        default:
                            throw new Exception("Unknown unit type:" + data.UnitType);
                    }

                    foreach (string part in data.ModelParts.Keys)
                    {
                        pdata = data.ModelParts[part];
                        // Bricks[part] is read right after SetModel, so the unit must then hold an
                        // entry under that key.
                        unit.SetModel(part, pdata.ModelFile);
                        unit.Bricks[part].ColorTint = pdata.Color;
                    }

                    if (data.UnitType == BrickGroup.UNIT_Construct)
                    {
                        weaponType = data.Weapon;
                        c = ((Construct)unit);
                        c.SetWeapon(weaponType);
                        foreach (KeyValuePair<int, Construct.ComponentType> kvp in data.Components)
                        {
                            // The saved int selects the mesh at that position in the freshly
                            // loaded construct model.
                            c.Components.Add(c.ConstructModel.Model.Meshes[kvp.Key], kvp.Value);
                        }
                    }
                    army.Units.Add(unit);
                }
            }

            public void Write(Stream stream)
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(stream, this);
            }
        }

        [Serializable]
        public class ModelPartData
        { 
            public string ModelFile;
            public Microsoft.Xna.Framework.Graphics.Color Color;
        }

        /// <summary>
        /// Weapon and Type stay null for unit kinds that don't set them, and Components is filled
        /// only for constructs.
        /// </summary>
        [Serializable]
        private class UnitData
        {
            public int UnitType;
            public string Weapon;
            public Dictionary<string, ModelPartData> ModelParts = new Dictionary<string,ModelPartData>();
            public Dictionary<int, Construct.ComponentType> Components = new Dictionary<int,Construct.ComponentType>();
            public string Type;
            public string Name;
        }

        /// <summary>
        /// Limits deserialization to the types the army format uses. The requested assembly must be
        /// this game's assembly, the XNA framework or mscorlib, and the resolved type must pass
        /// IsAllowed; anything else throws SerializationException, which stops Deserialize.
        /// </summary>
        private sealed class ArmyDataBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Only the simple assembly name is compared, so the version, culture and key token
                // in the stored name don't matter for the check; the full name is still passed to
                // Assembly.Load.
                string asm = new AssemblyName(assemblyName).Name;
                Type type = null;
                if (asm == typeof(Army).Assembly.GetName().Name
                    || asm == "Microsoft.Xna.Framework"
                    || asm == "mscorlib")
                {
                    type = Assembly.Load(assemblyName).GetType(typeName);
                }
                if (type == null || !IsAllowed(type))
                {
                    throw new SerializationException("Unexpected type in army data: " + typeName);
                }
                return type;
            }

            /// <summary>
            /// Arrays are judged by their element type, and generic types by their definition plus
            /// each argument, recursively. Dictionary&lt;string, ModelPartData&gt; passes because
            /// its definition lies in mscorlib's System.Collections.Generic and both arguments are
            /// listed; a generic from any other namespace fails.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                {
                    return IsAllowed(type.GetElementType());
                }
                if (type.IsGenericType)
                {
                    Type definition = type.GetGenericTypeDefinition();
                    if (definition.Assembly != typeof(object).Assembly || definition.Namespace != "System.Collections.Generic")
                    {
                        return false;
                    }
                    foreach (Type argument in type.GetGenericArguments())
                    {
                        if (!IsAllowed(argument))
                        {
                            return false;
                        }
                    }
                    return true;
                }
                return type == typeof(ArmyData)
                    || type == typeof(UnitData)
                    || type == typeof(ModelPartData)
                    || type == typeof(Construct.ComponentType)
                    || type == typeof(Microsoft.Xna.Framework.Graphics.Color)
                    || type == typeof(string)
                    || type == typeof(int);
            }
        }

        /// <summary>
        /// Appends .bwa to the given name, and File.Create replaces an existing file of that name.
        /// </summary>
        public void SaveFile(string filename)
        {
            using (FileStream fs = File.Create(filename + ".bwa"))
            {
                PackTo(fs);
            }
        }


        /// <summary>
        /// Produces the same bytes a saved file would hold, so Unpack(byte[]) can read them.
        /// </summary>
        public byte[] Pack()
        {
            MemoryStream ms = new MemoryStream();
            PackTo(ms);
            return ms.ToArray();
        }

        private void PackTo(Stream stream)
        {
            Army.ArmyData data = new ArmyData(this);
            data.Write(stream); 
        }

        /// <summary>
        /// Reads filename + .bwa. Any exception, whether from opening the file, the binder or
        /// rebuilding units, is logged and shown in a message box instead of being thrown, so the
        /// army may be left partly filled.
        /// </summary>
        public void LoadFile(string filename, Terrain terrain, Camera minifigCamera, Camera constructCamera)
        {
            try
            {
                using (FileStream fs = File.OpenRead(filename + ".bwa"))
                {
                    UnpackFrom(fs, terrain, minifigCamera, constructCamera);
                }
            }
            catch (Exception e)
            {
                DebugLog.Write(e);
                MessageBox.Show(e.Message);
            }
        }

        public void Unpack(byte[] buffer, Terrain terrain, Camera minifigCamera, Camera constructCamera)
        {
            MemoryStream ms = new MemoryStream(buffer);
            UnpackFrom(ms, terrain, minifigCamera, constructCamera);
            ms.Dispose();
        }

        /// <summary>
        /// A stream holding a type outside the binder's list throws inside Deserialize, before
        /// Unpack touches the army's units.
        /// </summary>
        private void UnpackFrom(Stream stream, Terrain terrain, Camera minifigCamera, Camera constructCamera)
        {
            BinaryFormatter bf = new BinaryFormatter();
            bf.Binder = new ArmyDataBinder();
            ArmyData data = (ArmyData)bf.Deserialize(stream);
            data.Unpack(this, Game, terrain, minifigCamera, constructCamera);
        }
    }
}
