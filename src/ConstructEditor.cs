/*
 * Runs the screen where a player builds a construct unit: a 3D model is picked from a file list,
 * its meshes are clicked to select them, and menu items assign the selected mesh as structure,
 * movement or weapon bricks. Each Update reads keyboard and mouse input first, turns the construct
 * under Ctrl plus left drag, and seats the minifig on it. Draw renders reflections, the ground
 * plane, the models and then three menus. Update and Draw dereference Construct directly, so
 * NewUnit or SetUnit has to run before them. Escape hands a named construct that has a model back
 * to the army editor's current army.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrikWars
{
    public class ConstructEditor : BWDrawableGameComponent
    {
        /// <summary>
        /// Unit being edited, shared by every method; replaced by NewUnit or SetUnit.
        /// </summary>
        private Construct Construct;
        /// <summary>
        /// Cached Construct.ConstructModel; cleared when the editor is disabled, which stops Update
        /// from moving the minifig.
        /// </summary>
        private ModelComponent ConstructModel;
        /// <summary>
        /// Mesh last picked by clicking in the 3D view; the brick menu items act on it.
        /// </summary>
        private ModelMesh selectedMesh;
        /// <summary>
        /// Together with selectedMeshOldColor, remembers the previously highlighted mesh and the
        /// highlight colour it had before it turned white, so that colour can be restored when
        /// another mesh is picked.
        /// </summary>
        private ModelMesh selectedMeshOld;
        private Color? selectedMeshOldColor = null;
        /// <summary>
        /// Figure drawn at the construct's seat position in a sitting pose.
        /// </summary>
        private Minifig MinifigModel;
        private ArmyEditor ArmyEditor;

        public Camera camera;
        PlaneRender plane;
        private Selector selector;

        SpriteFont font;
        Menu statsMenu;
        Menu constructList;
        Menu weaponStats;

        /// <summary>
        /// Cycling option list for the construct weapon, with a None entry first and then one entry
        /// per construct weapon type.
        /// </summary>
        MenuSelectItem weaponType;

        public ConstructEditor(BrikWars game, ArmyEditor armyEditor)
            : base(game)
        {
            ArmyEditor = armyEditor;
            this.BackgroundColor = Color.Black;
            this.CursorTextureName = "cursor";
        }

        #region Initialization
        protected override void LoadContent()
        {
            this.camera = new Camera(GraphicsDevice);
            camera.Position = new Vector3(60, 150, 200);
            camera.Target = new Vector3(0, 0, 0);
            // Reading UnitTypes triggers the stats file load if nothing has read the table yet.
            MinifigModel = new Minifig(null, ItemStatsDB.UnitTypes["Unit"], "minifig", BWGame, null, camera);
            MinifigModel.DefaultModelParts();

            font = Game.Content.Load<SpriteFont>("Fonts/Arial10");

            statsMenu = CreateMenu(font, MenuLocationX.Left, MenuLocationY.Top, 180, 300);
            statsMenu.BackgroundColor = Color.LightGray;
            statsMenu.DisabledColor = Color.DarkGreen;
            statsMenu.DrawBackground = true;
            statsMenu.Title = "Construct Stats";
            weaponType = new MenuSelectItem();
            weaponType.Add("", "None");
            foreach (Weapon t in ItemStatsDB.ConstructWeaponTypes.Values)
            {
                weaponType.Add(t.Type);
            }
            // Row order matters: 0 name, 1 structure, 2 movement, 3 weapon type, 4 weapon bricks,
            // 5 blank, 6 clear selection, 7 blank, 8 size, 9 armour, 10 movement, 11 cost. The
            // switch in UpdateKeyMouse and every Set call use these indexes.
            statsMenu.Add("< Name >");
            statsMenu.Add("Structure Bricks: ");
            statsMenu.Add("Movement Bricks: ");
            statsMenu.Add("< Weapon type > " + weaponType.CurrentOptionText());
            statsMenu.Add("Weapon Bricks: ");
            statsMenu.Add("");
            statsMenu.Add("Clear Selection");
            statsMenu.Add("");
            statsMenu.Add("Size:", false);
            statsMenu.Add("Armour:", false);
            statsMenu.Add("Movement:", false);
            statsMenu.Add("Cost:", false);

            weaponStats = CreateMenu(font, MenuLocationX.Right, MenuLocationY.Bottom, 140, 100);
            weaponStats.BackgroundColor = Color.LightGray;
            weaponStats.DisabledColor = Color.DarkGreen;
            weaponStats.DrawBackground = true;
            weaponStats.Title = "Weapon Stats";
            weaponStats.Add("Cost:", false);
            weaponStats.Add("Range:", false);
            weaponStats.Add("Skill:", false);
            weaponStats.Add("Damage:", false);

            constructList = CreateMenu(font, MenuLocationX.Right, MenuLocationY.Top, 140, 300);
            constructList.BackgroundColor = Color.LightGray;
            constructList.DrawBackground = true;
            constructList.Title = "Model Files";
            // Each file in the constructs content folder becomes a list entry with the folder
            // prefix and .xnb removed, so Content/Models/Constructs/tank.xnb becomes tank, which
            // UpdateModel later passes to SetModel.
            string[] files = Directory.GetFiles("Content/Models/Constructs/");
            string file;
            foreach (string s in files)
            {
                file = s.Replace("Content/Models/Constructs/", "");
                file = file.Replace(".xnb", "");
                constructList.Add(file);
            }

            this.selector = new Selector(GraphicsDevice, camera);
            this.plane = new PlaneRender(BWGame, camera);
            base.LoadContent();
        }

        /// <summary>
        /// Loads the named model, places it at the origin and frames it. With a bounding radius of
        /// 10, r is 20, so the camera sits at centre plus (20,20,20) and looks at centre plus
        /// (0,10,0) before zooming by 1.1. The current weapon choice is then reapplied to the new
        /// model and the menus are refreshed.
        /// </summary>
        private void UpdateModel(string modelName)
        {
            Construct.SetModel(modelName);
            ConstructModel = Construct.ConstructModel;
            Construct.Move(Vector3.Zero);
            float r = Construct.BoundingSphere.Radius * 2f;
            camera.Position = Construct.BoundingSphere.Center + new Vector3(r, r, r);
            camera.Target = Construct.BoundingSphere.Center + new Vector3(0, r / 2, 0);
            camera.Zoom(1.1f);
            Construct.SetWeapon(weaponType.CurrentOptionValue());
            MinifigModel.Sit();
            ResetMenus();
        }

        /// <summary>
        /// Passes the enabled state on to the construct. On disable, the cached model reference is
        /// dropped, so Update no longer positions the minifig until a model is set again.
        /// </summary>
        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            if (Construct != null)
            {
                Construct.Enable(Enabled);
                if (!Enabled)
                {
                    ConstructModel = null;
                }
            }
            base.OnEnabledChanged(sender, args);
        }
        #endregion

        #region Main Loop - Update and Draw
        public override void Update(GameTime gameTime)
        {
            UpdateKeyMouse();
            Construct.UpdateAnimations(gameTime);
            this.camera.UpdateCamera(GetDeltaMouseState());
            float displacement;

            // Holding left Ctrl while dragging with the left button turns the construct by
            // whichever mouse delta axis moved more: dx 30 and dy -50 picks -50 and passes -0.5 to
            // Rotate.
            if (Keyboard.GetState().IsKeyDown(Keys.LeftControl))
            {
                MouseState mState = Mouse.GetState();
                if (mState.LeftButton == ButtonState.Pressed)
                {
                    displacement = (Math.Abs(GetDeltaMouseState().X) > Math.Abs(GetDeltaMouseState().Y)) ? GetDeltaMouseState().X : GetDeltaMouseState().Y;
                    Construct.Rotate(displacement / 100f);
                }
            }
            // Every frame, keeps the minifig facing the construct's rotation and placed at its
            // world seat position.
            if (ConstructModel != null)
            {
                MinifigModel.SetRotation(ConstructModel.YRotation);
                MinifigModel.Move(Construct.SeatPositionWorld);
            }
            base.Update(gameTime);
        }
        /// <summary>
        /// Handles input in a fixed order: escape and space first, then name editing, then clicks
        /// on the file list, the stats menu and the 3D view.
        /// </summary>
        private void UpdateKeyMouse()
        {
            #region ESC
            KeyboardState kbState = GetDeltaKBState();
            if (kbState.IsKeyDown(Keys.Escape))
            {
                // Only a construct with a name and a loaded model joins the army, and the Contains
                // check keeps a re-edited unit from being added twice.
                if (Construct.Name.Length > 0 && Construct.ConstructModel != null)
                {
                    List<BrickGroup> units = ArmyEditor.currentArmy.Units;
                    if (!units.Contains(Construct))
                    {
                        units.Add(Construct);
                    }
                }
                BWGame.ArmyEditor();
            }
            KeyboardState kbState2 = GetDeltaKBState();
            if (kbState2.IsKeyDown(Keys.Space))
            {
                Construct.Explode();
            }
            #endregion
            #region Sort out name
            // While the name row is selected, newly pressed keys go through the menu's text
            // editing and the row is rewritten with the result.
            if (statsMenu.SelectedItem == 0)
            {
                Keys[] pressedKeys = GetDeltaKBState().GetPressedKeys();
                Construct.Name = statsMenu.Edit(Construct.Name, pressedKeys);
                statsMenu.Set("< Name > " + Construct.Name, 0);
            }
            #endregion
            #region Mouse
            if (GetDeltaMouseState().LeftButton == ButtonState.Pressed)
            {
                int selectedMenu = constructList.MouseSelect();
                if (selectedMenu >= 0)
                {
                    UpdateModel(constructList.SelectedValue());
                }
                selectedMenu = statsMenu.MouseSelect();
                if (selectedMenu >= 0)
                {
                    // Cases follow the stats menu rows. Rows 5 and 7 are blank and rows 8 to 11
                    // are only written by code, so they have no case.
                    switch (selectedMenu)
                    {
                        case 1:
                            if (selectedMesh != null)
                            {
                                Construct.AddMesh(selectedMesh, Construct.ComponentType.Structure);
                                UpdateInfoDisplay();
                            }
                            break;
                        case 2:
                            if (selectedMesh != null)
                            {
                                Construct.AddMesh(selectedMesh, Construct.ComponentType.Propulsion);
                                UpdateInfoDisplay();
                            }
                            break;
                        case 3:
                            // Advances to the next weapon option. If the chosen weapon has a
                            // sound, that sound is loaded from the Audio content folder and played
                            // once.
                            weaponType.ClickNext();
                            string newWeapon = weaponType.CurrentOptionValue();
                            if (newWeapon.Equals("none"))
                            {
                                Construct.SetWeapon(null);
                            }
                            else
                            {
                                Construct.SetWeapon(newWeapon);
                                if (Construct.WeaponSound != null)
                                {
                                    SoundEffect se = BWGame.Content.Load<SoundEffect>("Audio/" + Construct.WeaponSound);
                                    se.Play();
                                }
                            }
                            statsMenu.Set("< Weapon type > " + weaponType.CurrentOptionText(), 3);
                            ResetMenus();
                            break;
                        case 4:
                            // Weapon bricks are capped at twice the construct's size. With Size 3,
                            // a sixth weapon brick can still be added (count 5 is below 6), but a
                            // seventh is refused.
                            if (selectedMesh != null && Construct.ComponentCount(Construct.ComponentType.Weapon) < 2 * Construct.Size)
                            {
                                Construct.AddMesh(selectedMesh, Construct.ComponentType.Weapon);
                                UpdateInfoDisplay();
                                UpdateWeaponDisplay();
                            }
                            break;
                        case 6:
                            if (selectedMesh != null)
                            {
                                Construct.ClearMesh(selectedMesh);
                                UpdateInfoDisplay();
                            }
                            break;
                    }
                }
                #region select faces to edit
                // Picking in the 3D view is skipped while the pointer is over the file list or the
                // stats menu, so a click there does not also change the selected mesh.
                if (!constructList.IsMouseOver() && !statsMenu.IsMouseOver())
                {
                    selectedMesh = selector.GetMeshSelect(Construct);
                    if (selectedMesh != null)
                    {
                        // Before the new mesh is highlighted, the previous one gets back the
                        // colour it had before selection. With no saved colour, its current
                        // highlight is removed if missing or white, and otherwise reapplied.
                        if (selectedMeshOld != null)
                        {
                            if (selectedMeshOldColor.HasValue)
                            {
                                Construct.ConstructModel.HighLightMesh(selectedMeshOld, (Color)selectedMeshOldColor);
                            }
                            else
                            {
                                Color? meshColour = Construct.ConstructModel.HighLightGet(selectedMeshOld);
                                if (!meshColour.HasValue || meshColour.Value == Color.White)
                                {
                                    Construct.ConstructModel.HighLightRemove(selectedMeshOld);
                                }
                                else
                                {
                                    Construct.ConstructModel.HighLightMesh(selectedMeshOld, meshColour.Value);
                                }
                            }
                        }

                        selectedMeshOld = selectedMesh;
                        // The colour is read before the mesh is painted white, so the next pick
                        // can restore it.
                        selectedMeshOldColor = Construct.ConstructModel.HighLightGet(selectedMesh);

                        Construct.ConstructModel.HighLightMesh(selectedMesh, Color.White);
                    }
                }
                #endregion
            }
            #endregion
        }

        /// <summary>
        /// Writes the construct's weapon cost, range, skill and damage into rows 0 to 3 of the
        /// weapon panel.
        /// </summary>
        private void UpdateWeaponDisplay()
        {
            weaponStats.Set("Cost:" + Construct.WeaponCost, 0);
            weaponStats.Set("Range:" + Construct.WeaponRange, 1);
            weaponStats.Set("Skill:" + Construct.WeaponSkill, 2);
            weaponStats.Set("Damage:" + Construct.WeaponDamage, 3);
        }

        /// <summary>
        /// Refreshes the brick counts and totals. The movement shown is twice the propulsion brick
        /// count, so 3 movement bricks display 6.
        /// </summary>
        private void UpdateInfoDisplay()
        {
            statsMenu.Set("Structure Bricks: " + Construct.ComponentCount(Construct.ComponentType.Structure), 1);
            statsMenu.Set("Movement Bricks: " + Construct.ComponentCount(Construct.ComponentType.Propulsion), 2);
            statsMenu.Set("Weapon Bricks: " + Construct.ComponentCount(Construct.ComponentType.Weapon), 4);
            statsMenu.Set("Armour:" + Construct.Armour, 9);
            statsMenu.Set("Movement:" + (Construct.ComponentCount(Construct.ComponentType.Propulsion) * 2), 10);
            statsMenu.Set("Cost:" + Construct.Cost, 11);
        }

        /// <summary>
        /// Reflected copies are drawn before the plane and the real models after it; the menus are
        /// drawn last, over the scene.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            BeginDraw(gameTime);

            Construct.DrawReflected(gameTime, 1f, 0.5f, GraphicsOptions.ShaderSetting);
            // The minifig is only drawn once the construct has a model to sit on.
            if (Construct.ConstructModel != null)
            {
                MinifigModel.DrawReflected(gameTime, 0.4f, 0.5f, GraphicsOptions.ShaderSetting);
            }

            plane.DrawPlane();

            Construct.Draw(gameTime, 1f, 0.5f, GraphicsOptions.ShaderSetting);
            if (Construct.ConstructModel != null)
            {
                MinifigModel.Draw(gameTime, 0.4f, 0.5f, GraphicsOptions.ShaderSetting);
            }

            statsMenu.Draw();
            constructList.Draw();
            weaponStats.Draw();

            EndDraw(gameTime);
        }
        #endregion

        /// <summary>
        /// Starts a blank construct with an empty name; Escape will not add it to the army until a
        /// name is typed.
        /// </summary>
        public void NewUnit()
        {
            Construct = new Construct(ArmyEditor.currentArmy, BWGame, ArmyEditor.DummyTerrain, camera, "");
            ResetMenus();
        }

        /// <summary>
        /// Edits an existing construct and takes its model as the cached one.
        /// </summary>
        public void SetUnit(Construct construct)
        {
            Construct = construct;
            ConstructModel = Construct.ConstructModel;
            ResetMenus();
        }

        /// <summary>
        /// Brings every menu in line with the construct: selects its weapon in the option list when
        /// it has one, then rewrites name, size, brick counts and weapon stats.
        /// </summary>
        private void ResetMenus()
        {
            if (Construct.WeaponType != null)
            {
                weaponType.SelectByValue(Construct.WeaponType);
            }
            statsMenu.Set("< Name > " + Construct.Name, 0);
            statsMenu.Set("Size :" + Construct.Size, 8);
            UpdateInfoDisplay();
            UpdateWeaponDisplay();
        }
    }
}
