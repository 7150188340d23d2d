/*
 * Models a player-built vehicle unit whose game stats come from its model. The bounding radius of
 * the "main" model gives Size and hit points, and meshes tagged in Components as Structure,
 * Propulsion or Weapon give armour, movement, weapon level and point cost. AddMesh and ClearMesh
 * edit the tags and recompute cost, SetModel wipes them, and Hit removes a tagged mesh when it is
 * struck. A Minifig is seated with SetDriver, kept on the seat by Move and Rotate, and let out
 * with RemoveDriver; movement and skill are empty strings while no one drives.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework.Storage;

namespace BrikWars
{
    public class Construct : BrickGroup
    {
        #region Constructor
        public Construct(Army parentArmy, BrikWars game, Terrain terrain, Camera camera, string Name) : base(parentArmy, game, terrain, camera, Name)
        {
            this.UnitType = UNIT_Construct;
            UpdateSizeAndHP();

        }

        public Construct(Construct copy) : base(copy)
        {
            this.UnitType = UNIT_Construct;
            // SetModel clears Components, so the copied tags must be added after it.
            SetModel(copy.ConstructModel.ModelName);
            foreach (KeyValuePair<ModelMesh, ComponentType> pair in copy.Components)
            {
                // Mesh keys belong to the copy's model instance, so each tag is carried over by
                // mesh index to the matching mesh of this model.
                int index = copy.ConstructModel.Model.Meshes.IndexOf(pair.Key);
                Components.Add(ConstructModel.Model.Meshes[index], pair.Value);
            }
            this._cost = copy._cost;
            if (copy.WeaponInfo != null)
            {
                // Weapon and WeaponInfo are built anew from the copy's fields instead of being
                // assigned.
                Weapon weapon = new Weapon(copy.WeaponInfo.Weapon.Type, copy.WeaponInfo.Weapon.Skill, 
                    copy.WeaponInfo.Weapon.Range, copy.WeaponInfo.Weapon.Damage, copy.WeaponInfo.Weapon.CP);
                this.WeaponInfo = new WeaponInfo(copy.WeaponInfo.Name, copy.WeaponInfo.File, 
                    weapon, copy.WeaponInfo.Sound);
            }
            UpdateSizeAndHP();
        }
        #endregion


        #region STATE
        [Serializable]
        public enum ComponentType { Structure, Propulsion, Weapon };
        public Minifig Driver;

        public Dictionary<ModelMesh, ComponentType> Components = new Dictionary<ModelMesh,ComponentType>();
        #endregion


        public ModelComponent ConstructModel
        {
            get
            {
                // Null when no "main" model has been set.
                if (Bricks.ContainsKey("main"))
                    return Bricks["main"];
                else
                    return null;
            }
        }

        public Vector3 SeatPositionWorld
        {
            get
            {
                // The seat sits at the centre of the mesh named "4079", shifted 28 up and -8 on Z
                // in model space, then moved into world space by the model's World matrix.
                Vector3 seatPositionLocal = ConstructModel.Model.Meshes["4079"].BoundingSphere.Center + new Vector3(0, 28, -8);
                // World = YRotation * Position
                Vector3 seatPositionWorld = Vector3.Transform(seatPositionLocal, ConstructModel.World);
                return seatPositionWorld;
            }
        }

        #region Unit Variables

        /// <summary>
        /// Damage from hits that land on no tagged component; its floor is taken off movement, and
        /// UpdateSizeAndHP resets it to 0.
        /// </summary>
        float GeneralDamage;

        #region BrickGroup Override
        public int StructureLevel
        {
            get { return ComponentCount(ComponentType.Structure); }
        }

        public override string MovePerTurn
        {
            get
            {
                string move = "";
                if (Driver != null)
                {
                    // Two squares per propulsion component, minus floored general damage, never
                    // below 0: 3 components with 2.7 damage give 6 - 2 = 4.
                    int propulsionCount = ComponentCount(ComponentType.Propulsion) * 2;
                    propulsionCount = Math.Max(0, propulsionCount - (int)(Math.Floor(GeneralDamage)));
                    move = propulsionCount.ToString();
                }
                return move;
            }
        } 

        public override string UnitDescription { get { return this.ParentArmy.Name+":Construct " + Name; } }

        public override string Skill
        {
            get
            {
                if (Driver != null)
                {
                    return Driver.Type.Skill;
                }
                return "";
            }
        }

        public override string Armour
        {
            get
            {
                // No structure gives "1d6"; three structure components give "3d10".
                if (StructureLevel == 0)
                    return "1d6";
                else
                    return this.StructureLevel + "d10";
            }
        }

        public override string ComponentArmour
        {
            get 
            {
                // The first two structure components add nothing here: 2 gives "1d6", 4 gives
                // "2d10".
                if (StructureLevel <= 2)
                    return "1d6";
                else
                    return (StructureLevel - 2) + "d10"; 
            }
        }

        public override string WeaponRange
        {
            get
            {
                string range = "";
                // Range, skill and damage are the weapon's base dice scaled by WeaponLevel, or
                // empty when there is no weapon.
                if (WeaponInfo != null)
                    range = Dice.Scale(WeaponInfo.Weapon.Range, WeaponLevel);
                return range;
            }
        }

        public override string WeaponSkill
        {
            get
            {
                string skill = "";
                if (WeaponInfo != null)
                    skill = Dice.Scale(WeaponInfo.Weapon.Skill, WeaponLevel);
                return skill;
            }
        }

        public override string WeaponDamage
        {
            get
            {
                string damage = "";
                if (WeaponInfo != null)
                    damage = Dice.Scale(WeaponInfo.Weapon.Damage, WeaponLevel);
                return damage;
            }
        }

        public void SetWeapon(string weaponType)
        {
            // A null or empty type removes the weapon; otherwise the type is looked up in
            // ConstructWeaponTypes and given a sound by its category, "Melee" or "Gun", with no
            // sound for any other category.
            if (weaponType != null && weaponType.Length > 0)
            {
                Weapon weapon = ItemStatsDB.ConstructWeaponTypes[weaponType];
                string sound = null;
                if (weapon.Type.Equals("Melee"))
                    sound = "swoosh";
                else if (weapon.Type.Equals("Gun"))
                    sound = "zap";
                WeaponInfo = new WeaponInfo("", "", weapon, sound);
            }
            else
                WeaponInfo = null;
            // WeaponCost is part of the total, so the cost is recomputed after every weapon
            // change.
            UpdateCP();
        }

        public int WeaponLevel
        {
            get
            {
                int level = ComponentCount(ComponentType.Weapon);
                // Capped by damage: 5 weapon components at 1.5 hit points give floor(3.0) = 3.
                level = Math.Min(level, (int)Math.Floor(HitPoints * 2));  // Due to damage, may have too many weapon components for Gun
                return level;
            }
        }

        public override int WeaponCost
        {
            get
            {
                int cost = 0;
                if (WeaponInfo != null)
                    cost = WeaponInfo.Weapon.CP * WeaponLevel;
                return cost;
            }
        }

        public void SetModel(string modelFile)
        {
            SetModel("main", modelFile);
        }

        public override void SetModel(string part, string modelFile)
        {
            base.SetModel(part, modelFile);
            // Old tags point at meshes of the replaced model, so they are dropped before size and
            // hit points are recomputed.
            Components.Clear();
            UpdateSizeAndHP();
        }

        private void UpdateSizeAndHP()
        {
            float radius = BoundingSphere.Radius;
            // One size step per 60 units of radius: radius 200 gives 3; anything that rounds to 0
            // becomes 1.
            int size = (int) (Math.Round(radius / 60));
            if (size <= 0) size = 1;

            Size = size;
            HitPoints = Size;  // About as many hit points as a Large Brute (Hard to hit, but easy to kill)
            GeneralDamage = 0;

            UpdateCP();
        }

        private void UpdateCP()
        {
            // Cost is ceil(structure count × Size) plus one per propulsion component plus
            // WeaponCost, with 0.5 used when there is no structure: Size 3, no structure, 1
            // propulsion and no weapon gives 2 + 1 + 0 = 3.
            float multiplier = StructureLevel;
            if (multiplier == 0) multiplier = 0.5f;
            int CPforSizeAndAmour = (int)(Math.Ceiling(multiplier * this.Size));
            int CPforPropulsion = ComponentCount(ComponentType.Propulsion);
            _cost = CPforSizeAndAmour + CPforPropulsion + WeaponCost;
        }

        private int _cost;
        public override int Cost
        {
            get { return _cost; }
        }
        #endregion

        #endregion

        #region Model Functions
        public override void Hit(ModelMesh mesh, float damage)
        {
            // A strike on an untagged mesh adds the full damage to GeneralDamage; a strike on a
            // tagged one destroys that component and halves the damage passed on to base.Hit.
            if (mesh == null || !Components.ContainsKey(mesh))
            {
                // We've hit a null mesh, or a non-component, so inflict some damage on the construct structure
                GeneralDamage += damage;
            }
            else
            {
                Components.Remove(mesh);
                ConstructModel.DeleteMesh(mesh);
                damage /= 2;  // Half damage if the component is destroyed
            }

            base.Hit(mesh, damage);  // Do normal damage too to the construct structure

            // A destroyed construct also hits its driver
            if (HitPoints <= 0 && Driver != null)
            {
                // The driver takes the same, possibly halved, damage, but only once this hit has
                // brought the construct to 0 hit points or less.
                Driver.Hit(mesh, damage);
            }
        }

        public override void Move(Vector3 pos)
        {
            // The driver is repositioned only when the construct actually moves or turns.
            if (pos != Position)
            {
                base.Move(pos);
                UpdateDriverPos();
            }
        }

        public override void Rotate(float rot)
        {
            if (rot != 0)
            {
                base.Rotate(rot);
                UpdateDriverPos();
            }
        }

        private void UpdateDriverPos()
        {
            if (Driver != null)
            {
                // The driver takes the construct's heading and is placed on the seat.
                Driver.SetRotation(ConstructModel.YRotation);
                Driver.Move(SeatPositionWorld);
            }
        }

        #region Driver, Manipulate Model, etc.
        public void SetDriver(Minifig minifig)
        {
            if (Driver == null)
            {
                // A minifig that has already acted is refused and the HUD shows an ActionAlready
                // result instead.
                if (minifig.UsedActionThisTurn)
                {
                    GameRules.AttackResults harakiri = new GameRules.AttackResults();
                    harakiri.Attacker = minifig;
                    harakiri.Defender = this;
                    harakiri.Result = GameRules.AttackResult.ActionAlready;
                    BWGame.battle.ShowHudActionResult(harakiri);
                }
                else
                {
                    Driver = minifig;
                    Driver.IsDriving = true;
                    Driver.Construct = this;
                    Driver.Sit();
                    UpdateDriverPos();

                    // For dragging and droping, Does not use an action when started
                    if (!BWGame.battle.GamePhase.SetupPhase)
                    {
                        minifig.UsedActionThisTurn = true;
                        this.UsedActionThisTurn = true;
                    }

                    // Only the player who owns the minifig sends the boarding message, so the
                    // other side does not send it back.
                    if (BWGame.network.Mode != NetworkMode.Off && minifig.ArmyNum == BWGame.battle.Player)
                    {
                        BWGame.network.SendEnterExit(minifig, this, true);
                    }

                    // Move construct to same army as driver
                    if (minifig.ParentArmy != this.ParentArmy)
                    {
                        Army newArmy = minifig.ParentArmy;
                        this.ParentArmy.Units.Remove(this);
                        newArmy.Units.Add(this);
                        this.ParentArmy = newArmy;
                    }
                }
            }
        }

        public void RemoveDriver()
        {
            if (Driver != null)
            {
                // A driver who has already acted this turn cannot get out.
                if (Driver.UsedActionThisTurn)
                {
                    GameRules.AttackResults harakiri = new GameRules.AttackResults();
                    harakiri.Attacker = Driver;
                    harakiri.Defender = this;
                    harakiri.Result = GameRules.AttackResult.ActionAlready;
                    BWGame.battle.ShowHudActionResult(harakiri);
                }
                else
                {
                    Minifig driver = Driver;
                    driver.IsDriving = false;
                    driver.Construct = null;

                    if (NetworkEnabled)
                    {
                        BWGame.network.SendEnterExit(driver, this, false);
                    }

                    driver.Stand();
                    // Move near construct to the right
                    Vector3 newPos = driver.Position + new Vector3(BoundingSphere.Radius * 1.2f, 0, 0);
                    newPos.Y = Terrain.HeightMap.GetHeight(newPos.X, newPos.Z);
                    driver.Move(newPos);

                    // For dragging and droping, Does not use an action when done
                    if (!BWGame.battle.GamePhase.SetupPhase)
                        driver.UsedActionThisTurn = true;

                    Driver = null;
                }
            }
        }

        // Click on the mesh to select it, then click on the type (Structure, Propulsion, Weapon) to set it.
        public void AddMesh(ModelMesh selectedMesh, ComponentType componentType)
        {
            // A mesh that is already tagged has its type overwritten; it is then tinted with its
            // type's colour and the cost recomputed.
            if (Components.ContainsKey(selectedMesh))
            {
                Components[selectedMesh] = componentType;
            }
            else
            {
                Components.Add(selectedMesh, componentType);
            }
            ConstructModel.HighLightMesh(selectedMesh, ComponentColor(componentType));
            UpdateCP();
        }

        Color ComponentColor(ComponentType componentType)
        {
            switch (componentType)
            {
                case ComponentType.Weapon:
                    return Color.Red;
                case ComponentType.Structure:
                    return Color.Green;
                case ComponentType.Propulsion:
                    return Color.Blue;
            }
            return Color.White;
        }

        public void ClearMesh(ModelMesh selectedMesh)
        {
            // The highlight is removed and the cost recomputed even when the mesh was not tagged.
            if (Components.ContainsKey(selectedMesh))
            {
                Components.Remove(selectedMesh);
            }
            ConstructModel.HighLightRemove(selectedMesh);
            UpdateCP();
        }

        public int ComponentCount(ComponentType componentType)
        {
            // Walks the whole dictionary on every call, and the stat and cost properties call it
            // often.
            return Components.Count((pair) => pair.Value == componentType);
        }
        #endregion 

        #endregion
    }
}
