/*
 * Models an infantry unit built from several body-part models plus a weapon model, with most of
 * its stats read from its MinifigType. A Construct sets IsDriving and Construct and calls Sit or
 * Stand when the minifig gets in or out, and while driving the minifig reports the construct's
 * armour. Draw and DrawReflected render every part except the cape on non-Hero types and fade the
 * parts once hit points reach 0. DrawReflected swaps each part's camera for a mirrored one and a
 * black tint, then puts both back.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrikWars
{
    public class Minifig : BrickGroup
    {
        public MinifigType Type; // Each type may have a different model.

        #region STATE
        public bool IsDriving;
        public Construct Construct;
        #endregion


        #region CONSTRUCTORS
        public Minifig(Army parentArmy, MinifigType type, string name, BrikWars game, Terrain terrain, Camera camera)
            : base(parentArmy, game, terrain, camera, name)
        {            
            this.UnitType = UNIT_Minifig;
            this.Type = type;
            // One hit point.
            HitPoints = 1;

            this.IsDriving = false;
            this.Construct = null;
            DefaultModelParts();
        }

        public Minifig(Minifig copy) : base(copy)
        {
            this.UnitType = UNIT_Minifig;
            this.Type = copy.Type;
            // Type, WeaponInfo and Construct are assigned directly from the copy rather than newly
            // built.
            this.WeaponInfo = copy.WeaponInfo;

            this.IsDriving = copy.IsDriving;
            this.Construct = copy.Construct;
        }
        #endregion

        /// <summary>
        /// Reads WeaponInfo.Weapon, so it depends on a weapon having been set, as DefaultModelParts
        /// does when no "Weapon" part exists.
        /// </summary>
        public override int Cost { get { return this.Type.CP + this.WeaponInfo.Weapon.CP; } }
        public override string MovePerTurn { get { return this.Type.Move; } }

        public override string UnitDescription { get { return this.ParentArmy.Name+":"+this.Type.UnitType + " " + Name; } }
        public override string Skill { get { return Type.Skill; } }

        public override string Armour
        {
            get
            {
                if (IsDriving) return Construct.Armour;
                else return this.Type.Armour;
            }
        }

        public override string ComponentArmour { get { return this.Armour; } }


        public void DefaultModelParts()
        {
            // Load default minifig model files
            List<BodyPart> partList = ModelDBXml.BodyParts;

            foreach (BodyPart part in partList)
            {
                // Only empty slots get the first listed option, so parts already chosen are kept.
                if (!Bricks.ContainsKey(part.Name))
                {
                    SetModel(part.Name, part.Options[0].File);
                }
            }

            // Set up a default weapon
            if (!Bricks.ContainsKey("Weapon"))
            {
                SetWeapon(ModelDBXml.DefaultWeapon());
            }

            // The cape is always loaded; the Draw methods hide it on non-Hero types.
            SetModel("Cape", "Cape");
        }

        public void SetWeapon(WeaponInfo weapon)
        {
            // The weapon's file is loaded as the "Weapon" part, and its stats are kept for Cost.
            SetModel("Weapon", weapon.File);
            WeaponInfo = weapon;
        }

        public override void Hit(ModelMesh mesh, float damage)
        {
            base.Hit(mesh, damage);
        }

        public override void Draw(GameTime gameTime, float modelAlpha, float blend, int shaderVersion)
        {
            foreach (ModelComponent part in Bricks.Values)
            {
                // A part is skipped only when it is the cape and the type is not "Hero".
                if ((part.ModelName.Equals("Cape") && !Type.UnitType.Equals("Hero")) == false)
                {
                    float tintAlpha;
                    // A minifig at 0 hit points or less is drawn faded at 0.2 alpha.
                    if (HitPoints <= 0)
                        tintAlpha = 0.2f;
                    else
                        tintAlpha = modelAlpha;

                    // Draw opaque parts
                    part.DrawItem(gameTime, tintAlpha, blend, 1, shaderVersion);
                }
            }
        }

        public override void DrawReflected(GameTime gameTime, float modelAlpha, float blend, int shaderVersion)
        {
            Camera cam = new Camera(this.BWGame.GraphicsDevice);
            Plane waterPlane = new Plane(Vector3.Up, 0);
            cam.Position = Camera.Position;
            cam.Target = Camera.Target;
            cam.UpVector = Camera.UpVector;
            // use the special reflected matrix to put this in the right place to make the image
            cam.View = Matrix.CreateReflection(waterPlane) * cam.View;

            Color tint = ColorTint;

            Dictionary<ModelComponent, Camera> originalCamera = new Dictionary<ModelComponent, Camera>();
            foreach (ModelComponent part in Bricks.Values)
            {
                // Save the original camera and set the new camera
                originalCamera.Add(part, part.Camera);
                part.Camera = cam;
            }
            // The reflection is drawn black; the tint saved above is restored afterwards.
            ColorTint = Color.Black;

            foreach (ModelComponent part in Bricks.Values)
            {
                if ((part.ModelName.Equals("Cape") && !Type.UnitType.Equals("Hero")) == false)
                {
                    float tintAlpha;
                    if (HitPoints <= 0)
                        tintAlpha = 0.2f;
                    else
                        tintAlpha = modelAlpha;

                    // Draw opaque parts
                    part.DrawItem(gameTime, tintAlpha, 0.5f, 0.2f, shaderVersion);
                }
            }

            ColorTint = tint;
            // Copy back original cameras
            foreach (ModelComponent part in Bricks.Values)
            {
                // Each part gets back the camera saved before drawing.
                part.Camera = originalCamera[part];
            }
        }

        public void Sit()
        {
            // Rotate model for legs forwards to sit in car
            foreach (ModelBone bone in Bricks["legL"].Model.Bones)
            {
                // Every bone of each leg is turned -90° about X and shifted (0, -34, -18) so the
                // legs point forward as if seated.
                bone.Transform = Matrix.CreateRotationX(MathHelper.ToRadians(-90.0f))
                    * Matrix.CreateTranslation(0, -34.0f, -18.0f);
            }
            foreach (ModelBone bone in Bricks["legR"].Model.Bones)
            {
                bone.Transform = Matrix.CreateRotationX(MathHelper.ToRadians(-90.0f))
                    * Matrix.CreateTranslation(0, -34.0f, -18.0f);
            }
        }

        public void Stand()
        {
            // Rotate model for legs back down
            foreach (ModelBone bone in Bricks["legL"].Model.Bones)
            {
                // Stand sets each leg bone to identity, dropping whatever transform it had,
                // including Sit's.
                bone.Transform = Matrix.Identity;
            }
            foreach (ModelBone bone in Bricks["legR"].Model.Bones)
            {
                bone.Transform = Matrix.Identity;
            }
        }

    }
}
