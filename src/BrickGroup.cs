/*
 * Represents one game unit built from named model components, each of which is also added to the
 * game's component list so it updates and draws. Moving and rotating apply to every component, and
 * when the army is networked each change is sent before it is applied locally. EndOfTurn resets
 * the per-turn state: start position, rolled movement and the action flag. Hit can start an
 * explosion, which UpdateAnimations then advances each frame by offsetting every model bone until
 * one reaches the terrain. Weapon and stat properties return empty, null or zero defaults that
 * subclasses can override.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace BrikWars
{
    public class BrickGroup
    {
        #region Members
        protected BrikWars BWGame;
        protected Camera Camera;
        protected Terrain Terrain;

        /// <summary>
        /// -1 means neither minifig nor construct, so UseAction then flags only this group itself.
        /// </summary>
        public int UnitType = -1;
        public const int UNIT_Minifig = 0, UNIT_Construct = 1;

        public string Name;
        /// <summary>
        /// Keyed by part name; each value is also in BWGame.Components, and SetModel keeps the two
        /// in step when a part is replaced.
        /// </summary>
        public Dictionary<string, ModelComponent> Bricks = new Dictionary<string,ModelComponent>();
        /// <summary>
        /// Snapshot taken in EndOfTurn; together with MoveRolledThisTurn it records where the unit
        /// began this turn and how far it may move.
        /// </summary>
        public Vector3 PosAtStartOfTurn;
        public int MoveRolledThisTurn;
        public BoundingSphere BoundingSphere;

        public Army ParentArmy;
        public bool UsedActionThisTurn;
        public float HitPoints;
        public Color ColorTint = Color.White;
        protected WeaponInfo WeaponInfo;
        #endregion

        #region Animation data

        /// <summary>
        /// exploding marks a running explosion; startExplosion stays false until the first
        /// UpdateAnimations call after Explode has captured the start time and bone speeds.
        /// </summary>
        bool exploding = false;
        bool startExplosion = false;
        TimeSpan explodeStart;
        /// <summary>
        /// Per-bone velocity, chosen once at the start of each explosion.
        /// </summary>
        Dictionary<ModelBone, Vector3> speeds;
        Random rnd = new Random();
        SoundEffect bang;
        #endregion

        #region Properties
        public BrickGroup(Army parentArmy, BrikWars game, Terrain terrain, Camera camera, string name) 
        {
            this.ParentArmy = parentArmy;
            this.BWGame = game;
            this.Terrain = terrain;
            this.Camera = camera;
            this.Name = name;
            this.UsedActionThisTurn = false;
            // Bricks is still empty at this point, so this call affects no component yet.
            this.Enable(false);
        }
        /// <summary>
        /// Builds new model components from each source part's model file, so the copy shares no
        /// ModelComponent with the source; each part's tint is carried over, and the new components
        /// start hidden.
        /// </summary>
        public BrickGroup(BrickGroup copy)
        {
            this.ParentArmy = copy.ParentArmy;
            this.BWGame = copy.BWGame;
            this.Camera = copy.Camera;
            this.Terrain = copy.Terrain;
            this.HitPoints = copy.HitPoints;
            this.UsedActionThisTurn = copy.UsedActionThisTurn;
            this.Name = String.Copy(copy.Name);
            this._modelsize = copy._modelsize;
            foreach (KeyValuePair<string, ModelComponent> model in copy.Bricks)
            {
                this.SetModel(model.Key, model.Value.ModelName);
                this.Bricks[model.Key].ColorTint = model.Value.ColorTint;
            }
            this.Enable(false);
        }
        public override string ToString()
        {
            return UnitDescription;
        }

        /// <summary>
        /// Index of the parent army in the battle's army list, or -1 when it is not in the list;
        /// NetworkEnabled uses it as the key.
        /// </summary>
        public int ArmyNum
        {
            get
            {
                return BWGame.battle.armies.IndexOf(this.ParentArmy);
            }
        }

        /// <summary>
        /// Index within the parent army's unit list, or -1 if the unit is not in it.
        /// </summary>
        public int UnitNum
        {
            get { return ParentArmy.Units.IndexOf(this); }
        }

        Vector3 _position = Vector3.Zero;
        /// <summary>
        /// Setting the position pushes the same value to every current component, so the parts move
        /// together.
        /// </summary>
        public Vector3 Position
        {
            get { return _position; }
            set
            {
                _position = value;

                foreach (ModelComponent component in Bricks.Values)
                {
                    component.Position = this.Position;
                }
            }
        }

        int _modelsize = 1;
        public virtual int Size
        {
            get { return _modelsize; }
            protected set { _modelsize = value; }
        }

        #endregion

        /// <summary>
        /// Builds the new component before removing any old one for the same part. The old one is
        /// unloaded, disabled and taken out of both Bricks and the game's components, so the Add
        /// below cannot hit a duplicate key and no stale part keeps drawing. The bounding sphere is
        /// recomputed because the set of parts has changed.
        /// </summary>
        public virtual void SetModel(string part, string modelFile)
        {
            ModelComponent theModelComponent = new ModelComponent(BWGame, this.Camera, modelFile, this);
            if (Bricks.ContainsKey(part))
            {
                ModelComponent replacedModel = Bricks[part];
                replacedModel.UnloadModel();
                replacedModel.Enabled = false;
                Bricks.Remove(part);
                this.BWGame.Components.Remove(replacedModel);
            }

            this.Bricks.Add(part, theModelComponent);
            this.BWGame.Components.Add(theModelComponent);

            this.UpdateBoundingSphere();
        }

        /// <summary>
        /// Refreshes each component's sphere first, then merges them one at a time, starting from a
        /// default sphere.
        /// </summary>
        public void UpdateBoundingSphere()
        {
            BoundingSphere newbs = new BoundingSphere();

            foreach (ModelComponent component in this.Bricks.Values)
            {
                component.UpdateBoundingSphere();
                newbs = BoundingSphereHelper.CreateMerged(newbs, component.BoundingSphere);
            }

            this.BoundingSphere = newbs;
        }

        /// <summary>
        /// Sets Enabled and Visible together, so a hidden group also stops receiving component
        /// updates.
        /// </summary>
        public void Enable(bool enabled)
        {
            foreach (ModelComponent theModelComponent in this.Bricks.Values)
            {
                theModelComponent.Enabled = enabled;
                theModelComponent.Visible = enabled;
            }
        }

        /// <summary>
        /// True when the network layer handles this unit's army, looked up by ArmyNum.
        /// </summary>
        protected bool NetworkEnabled
        {
            get
            {
                return BWGame.network.NetworkEnabled(this.ArmyNum);
            }
        }

        /// <summary>
        /// Does nothing when the position is unchanged, so no network message is sent for a no-op;
        /// otherwise the move is sent first and then applied.
        /// </summary>
        public virtual void Move(Vector3 pos)
        {
            if (pos != this.Position)
            {
                if (NetworkEnabled)
                {
                    BWGame.network.SendMove(this, pos);
                }
                this.Position = pos;
            }
        }

        /// <summary>
        /// Relative turn about the vertical axis; a zero angle is skipped, so nothing is sent.
        /// </summary>
        public virtual void Rotate(float rot)
        {
            if (rot != 0f)
            {
                if (NetworkEnabled)
                {
                    BWGame.network.SendRotation(this, rot, false);
                }

                foreach (ModelComponent component in Bricks.Values)
                {
                    component.Turn(0, rot, 0);
                }
            }
        }

        /// <summary>
        /// Absolute rotation: unlike Rotate, it always sends and applies, even when the angle is
        /// unchanged, and it passes true where Rotate passes false.
        /// </summary>
        public void SetRotation(float rot)
        {
            if (NetworkEnabled)
            {
                BWGame.network.SendRotation(this, rot, true);
            }

            foreach (ModelComponent component in Bricks.Values)
            {
                component.YRotation = rot;
            }
        }

        /// <summary>
        /// Returns the group to the origin through Move, so a networked army also sends that move.
        /// It then resets each component's rotation and sets every bone back to identity, which
        /// removes any explosion offsets.
        /// </summary>
        public void ResetLocation()
        {
            this.Move(Vector3.Zero);
            foreach (ModelComponent component in Bricks.Values)
            {
                component.Rotate(MathHelper.ToRadians(180), MathHelper.ToRadians(0), MathHelper.ToRadians(0));

                foreach (ModelBone bone in component.Model.Bones)
                {
                    bone.Transform = Matrix.Identity;
                }
            }
        }

        /// <summary>
        /// Prepares the next turn: the current spot becomes the start point, a new movement
        /// allowance is rolled from the MovePerTurn dice text, and the action flag is cleared.
        /// </summary>
        public void EndOfTurn()
        {
            this.PosAtStartOfTurn = this.Position;
            this.MoveRolledThisTurn = Dice.Roll(this.MovePerTurn);
            this.UsedActionThisTurn = false;
        }

        /// <summary>
        /// Tests every mesh of this group against every mesh of the other and returns true at the
        /// first overlap; it returns false when either group has no meshes.
        /// </summary>
        public bool CheckCollision(BrickGroup otherFig)
        {
            foreach (ModelComponent modelComponent in Bricks.Values)
            {
                foreach (ModelMesh mesh in modelComponent.Model.Meshes)
                {
                    foreach (ModelComponent otherFigModelComponent in otherFig.Bricks.Values)
                    {
                        foreach (ModelMesh otherFigMesh in otherFigModelComponent.Model.Meshes)
                        {
                            // Each mesh sphere is moved by its component's position and shrunk to
                            // 80% of its radius, so meshes that only just touch do not count. For
                            // example, two radius-10 spheres become radius 8, and centers 17 apart
                            // then do not intersect because 8 + 8 is less than 17.
                            BoundingSphere sphere = new BoundingSphere(mesh.BoundingSphere.Center + modelComponent.Position, mesh.BoundingSphere.Radius * 0.8f);
                            BoundingSphere otherFigSphere = new BoundingSphere(otherFigMesh.BoundingSphere.Center + otherFigModelComponent.Position, otherFigMesh.BoundingSphere.Radius * 0.8f);

                            if (sphere.Intersects(otherFigSphere))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        #region Exploding code
        public void Explode()
        {
            this.Explode(true);
        }
        /// <summary>
        /// Clearing startExplosion makes the next UpdateAnimations call pick a new start time and
        /// new bone speeds; passing false stops the animation instead.
        /// </summary>
        protected void Explode(bool start)
        {
            this.exploding = start;
            this.startExplosion = false;
        }

        /// <summary>
        /// Does nothing unless an explosion is running. The first call picks the speeds; every call
        /// then places each bone from the real time elapsed since the start.
        /// </summary>
        public void UpdateAnimations(GameTime gameTime)
        {

            if (this.exploding)
            {
                if (!this.startExplosion)
                {
                    this.explodeStart = gameTime.TotalRealTime;
                    this.startExplosion = true;

                    // We don't use a height map here. Instead we just use
                    // a random function to choose horizontal speeds, and
                    // hardcode a common upward velocity.
                    this.speeds = new Dictionary<ModelBone, Vector3>();

                    // Horizontal spread is a tenth of the upward speed: horizSpeed is 100, and
                    // Next(0, 200) - 100 gives X and Z in the range -100..99.
                    float upwardsSpeed = 1000.0f;
                    int horizSpeed = (int)(upwardsSpeed / 10);

                    // Choose random, slightly randomizes
                    // horizontal velocities.
                    foreach (ModelComponent component in Bricks.Values)
                    {
                        foreach (ModelBone bone in component.Model.Bones)
                        {
                            // Every bone of every component needs an entry, because the loop below
                            // reads speeds[bone] for each one.
                            this.speeds.Add(bone, new Vector3(
                                ((rnd.Next(0, horizSpeed * 2) - horizSpeed)),
                                (-upwardsSpeed),
                                (rnd.Next(0, horizSpeed * 2) - horizSpeed)));
                        }
                    }
                }

                float time = (float)(gameTime.TotalRealTime - this.explodeStart).TotalSeconds;

                // Move every part of the fig away from its center.
                float gravityAccel = -1000f * time;
                foreach (ModelComponent component in Bricks.Values)
                {
                    foreach (ModelBone bone in component.Model.Bones)
                    {
                        Vector3 speed = speeds[bone];
                        speed = new Vector3(
                            speed.X,
                            speed.Y - gravityAccel,
                            speed.Z);

                        Vector3 position = speed * time;

                        // The offset is moved into world space to sample the terrain at that spot;
                        // height is the component's Y minus the ground height below that point.
                        Vector3 world = Vector3.Transform(position, component.World);
                        float height = component.Y - Terrain.HeightMap.GetHeight(world.X, world.Z);

                        // Once the offset passes height, the explosion ends for the whole group
                        // from the next frame on, though the remaining bones in this pass are
                        // still placed. This bone is clamped using its meshes' lowest point and
                        // largest radius.
                        if (position.Y > height)
                        {
                            this.exploding = false;
                            this.startExplosion = false;

                            // Both values start at 0, so lowestPoint never rises above 0 and
                            // largestRadius never drops below it; a bone with no meshes is placed
                            // exactly at height.
                            float lowestPoint = 0f;
                            float largestRadius = 0f;
                            foreach (ModelMesh mesh in component.Model.Meshes)
                            {
                                if (mesh.ParentBone == bone)
                                {
                                    lowestPoint = Math.Min(mesh.BoundingSphere.Center.Y - mesh.BoundingSphere.Radius, lowestPoint);
                                    largestRadius = Math.Max(mesh.BoundingSphere.Radius, largestRadius);
                                }
                            }
                            position.Y = height - lowestPoint - largestRadius;
                        }

                        bone.Transform = Matrix.CreateTranslation(position);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Every hit that leaves hit points at or below zero plays the sound and restarts the
        /// explosion, including hits after the first. The sound is loaded once and then reused.
        /// </summary>
        public virtual void Hit(ModelMesh mesh, float damage)
        {
            HitPoints -= damage;
            if (HitPoints <= 0f)
            {
                if (bang == null)
                {
                    bang = BWGame.Content.Load<SoundEffect>("Audio/explosion");
                }
                bang.Play();
                Explode();
            }
        }
        
        #region Other unit info
		
		/// <summary>
		/// Dice text that EndOfTurn rolls; it is empty in the base class.
		/// </summary>
		public virtual string MovePerTurn
		{
			get { return ""; }
		}
		
		
        public virtual string UnitDescription
        {
            get { return ((ParentArmy != null) ? ParentArmy.Name : "") + ":" + Name; }
        }

        public virtual string Skill
        {
            get { return ""; }
        }

        public virtual string Armour
        {
            get { return ""; }
        }
        
        public virtual string ComponentArmour
        {
            get { return ""; }
        }
        
        /// <summary>
        /// The weapon properties read from WeaponInfo and return null, or 0 for cost, when no
        /// weapon is set.
        /// </summary>
        public virtual string WeaponType
        {
            get
            {
                if (this.WeaponInfo != null)
                {
                    return this.WeaponInfo.Weapon.Type;
                }
                return null;
            }
        }
        
        public virtual int WeaponCost
        {
        	get
        	{
        		if (this.WeaponInfo != null)
        		{
        			return this.WeaponInfo.Weapon.CP;
        		}
        		return 0;
        	}
        }
        
        public virtual string WeaponSound
        {
        	get
        	{
        		if (this.WeaponInfo != null)
        		{
        			return this.WeaponInfo.Sound;
        		}
        		return null;
        	}
        }
        
        public virtual string WeaponRange
        {
            get
            {
                if (this.WeaponInfo != null)
                {
                    return this.WeaponInfo.Weapon.Range;
                }
                return null;
            }
        }

        public virtual string WeaponSkill
        {
            get
            {
                if (this.WeaponInfo != null)
                {
                    return this.WeaponInfo.Weapon.Skill;
                }
                return null;
            }
        }

        public virtual string WeaponDamage
        {
            get
            {
                if (this.WeaponInfo != null)
                {
                    return this.WeaponInfo.Weapon.Damage;
                }
                return null;
            }
        }

        public virtual int Cost
        {
            get
            {
                return 0;
            }
        }
        #endregion

        /// <summary>
        /// Draws each component with the given alpha and blend, and a fixed 1 as the fourth
        /// argument.
        /// </summary>
        public virtual void Draw(GameTime gameTime, float modelAlpha, float blend, int shaderVersion)
        {
            foreach (ModelComponent component in Bricks.Values)
            {
                component.DrawItem(gameTime, modelAlpha, blend, 1f, shaderVersion);
            }
        }

        /// <summary>
        /// Draws a mirror image across the plane y = 0: a temporary camera copies the main camera
        /// and premultiplies the reflection onto its view. For this pass only, each component's
        /// camera is swapped for it and the group's tint is set to black, with blend fixed at 0.9
        /// and a fourth argument of 0.2. Both are restored afterwards, so the normal Draw is
        /// unaffected.
        /// </summary>
        public virtual void DrawReflected(GameTime gameTime, float modelAlpha, float blend, int shaderVersion)
        {
            Plane reflectionPlane = new Plane(Vector3.Up, 0f);
            Camera reflectionCamera = new Camera(this.BWGame.GraphicsDevice);
            reflectionCamera.Position = this.Camera.Position;
            reflectionCamera.Target = this.Camera.Target;
            reflectionCamera.UpVector = this.Camera.UpVector;
            reflectionCamera.View = Matrix.CreateReflection(reflectionPlane) * reflectionCamera.View;

            Color oldColor = this.ColorTint;
            Dictionary<ModelComponent, Camera> oldCameras = new Dictionary<ModelComponent, Camera>();
            foreach (ModelComponent component in Bricks.Values)
            {
                oldCameras.Add(component, component.Camera);
                component.Camera = reflectionCamera;
            }
            this.ColorTint = Color.Black;

            foreach (ModelComponent component in Bricks.Values)
            {
                 component.DrawItem(gameTime, modelAlpha, 0.9f, .2f, shaderVersion);
            }
            
            this.ColorTint = oldColor;
            foreach (ModelComponent component in Bricks.Values)
            {
                 component.Camera = oldCameras[component];
            }
        }
        
        /// <summary>
        /// Marks the action used for this unit and, through the cast chosen by UnitType, for the
        /// linked driver or driven construct, so a driver and its vehicle share one action per
        /// turn.
        /// </summary>
        public void UseAction()
        {
            this.UsedActionThisTurn = true;
            if (this.UnitType == UNIT_Construct)
            {
                Construct theConstruct = (Construct) this;
                if (theConstruct.Driver != null)
                {
                    theConstruct.Driver.UsedActionThisTurn = true;
                }
            }
            else if (this.UnitType == UNIT_Minifig)
            {
                Minifig  theMinifig = (Minifig) this;
                if (theMinifig.IsDriving)
                {
                    theMinifig.Construct.UsedActionThisTurn = true;
                }
            }
        }
    }
}
