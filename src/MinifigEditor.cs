/*
 * Runs the edit screen for a single Minifig belonging to the army open in an ArmyEditor. The left
 * menu holds the name, type, one row per body part and the weapon. Panels on the right show unit
 * stats, weapon stats and a color palette, and a 3D view shows the figure with its reflection over
 * a plane. NewUnit or SetUnit must be called before Update or Draw, because both dereference Unit.
 * On Escape, a named figure is added to the army's unit list if it is not already there, and
 * control returns to the army editor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace BrikWars
{
    public class MinifigEditor : BWDrawableGameComponent
    {
        /// <summary>
        /// The same camera is handed to the plane and to figures made by NewUnit.
        /// </summary>
        public Camera camera;
        Menu menu;
        ArmyEditor ArmyEditor;
        Minifig Unit;
        /// <summary>
        /// Each item's Name is a body part name and doubles as the key into Unit.Bricks. Item k
        /// belongs to menu row k + 2.
        /// </summary>
        List<MenuSelectItem> bodypartmenu = new List<MenuSelectItem>();
        MenuSelectItem weaponmenu;
        /// <summary>
        /// When set to "Clear", the colors applied by SetPartColor get alpha 128.
        /// </summary>
        MenuSelectItem transparency;
        Menu stats;
        Menu weaponStats;
        Menu colorMenu;
        PlaneRender plane;
        /// <summary>
        /// A click on the left menu changes something only if the previous click chose the same
        /// row. The first click on row 3 (stored -1) only records 3; a second click on row 3 cycles
        /// that part.
        /// </summary>
        int oldItemSelected = -1;

        public MinifigEditor(BrikWars game, ArmyEditor armyEditor)
            : base(game)
        {
            BackgroundColor = Color.Black;
            CursorTextureName = "cursor";
            this.ArmyEditor = armyEditor;
        }

        /// <summary>
        /// Puts every select item on the figure's current model. Each body part name must be a key
        /// in Unit.Bricks; the weapon is synced only if the figure has one.
        /// </summary>
        private void SelectCurrent()
        {
            foreach (MenuSelectItem bpm in bodypartmenu)
            {
                bpm.SelectByValue(Unit.Bricks[bpm.Name].ModelName);
            }

            if (Unit.Bricks.ContainsKey("Weapon"))
            {               
                ModelComponent brick = Unit.Bricks["Weapon"];
                weaponmenu.SelectByValue(brick.ModelName);
            }
        }

        protected override void LoadContent()
        {
            SpriteFont font = Game.Content.Load<SpriteFont>("Fonts/Arial10");

            camera = new Camera(GraphicsDevice);
            camera.Position = new Vector3(60, 150, 200);
            camera.Target = new Vector3(-20, 50, 0);

            menu = CreateMenu(font, MenuLocationX.Left, MenuLocationY.Top, 240, GraphicsDevice.Viewport.Height - 40);
            menu.BackgroundColor = Color.LightGray;
            menu.DrawBackground = true;
            menu.Title = "Minifig Stats";
            menu.Add("< Name >");
            menu.Add("< Minifig Type >");


            // Adds one row per body part after the two fixed rows, so the weapon row added next is
            // always the last row.
            foreach (BodyPart bodypart in ModelDBXml.BodyParts)
            {
                MenuSelectItem mp = new MenuSelectItem();
                mp.Name = bodypart.Name;

                foreach (BodyPartOption bpo in bodypart.Options)
                {
                    mp.Add(bpo.File, bpo.Name);
                }
                
                bodypartmenu.Add(mp);
                menu.Add("< Change " + mp.Name + " >");
            }

            weaponmenu = new MenuSelectItem();
            weaponmenu.Name = "Weapon";

            // Options are stored by file and shown by name. Update looks the weapon up again by
            // its shown name through WeaponByName.
            foreach (WeaponInfo wp in ModelDBXml.Weapons.Values)
            {
                weaponmenu.Add(wp.File, wp.Name);               
            }
            
            menu.Add("< Change Weapon >");

            int width = 120;
            stats = CreateMenu(font, MenuLocationX.Right, MenuLocationY.Top, width, 100);
            stats.BackgroundColor = Color.LightGray;
            stats.DisabledColor = Color.DarkGreen;
            stats.DrawBackground = true;
            stats.Title = "Unit Stats";
            // These labels are placeholders; each Update overwrites all four rows with the label
            // plus the current value.
            stats.Add("Cost:", false);
            stats.Add("Skill:", false);
            stats.Add("Move:", false);
            stats.Add("Armour:", false);

            colorMenu = CreateMenu(font, MenuLocationX.Right, MenuLocationY.Middle, width, 240);
            colorMenu.BackgroundColor = Color.LightGray;
            colorMenu.DisabledColor = Color.DarkGreen;
            colorMenu.DrawBackground = true;
            colorMenu.Title = "Colors";
            transparency = new MenuSelectItem();
            transparency.Add("Opaque");
            transparency.Add("Clear");
            // Row 0 of the palette toggles transparency, and rows 1 to 11 are color names that
            // SetPartColor passes to ColorParser.Parse.
            colorMenu.Add("< " + transparency.CurrentOptionText() + " >");
            colorMenu.Add("Black");
            colorMenu.Add("White");
            colorMenu.Add("Gray");
            colorMenu.Add("Red");
            colorMenu.Add("Green");
            colorMenu.Add("Blue");
            colorMenu.Add("Orange");
            colorMenu.Add("Yellow");
            colorMenu.Add("Pink");
            colorMenu.Add("Purple");
            colorMenu.Add("Brown");

            weaponStats = CreateMenu(font, MenuLocationX.Right, MenuLocationY.Bottom, width, 100);
            weaponStats.BackgroundColor = Color.LightGray;
            weaponStats.DisabledColor = Color.DarkGreen;
            weaponStats.DrawBackground = true;
            weaponStats.Title = "Weapon Stats";
            weaponStats.Add("Cost:", false);
            weaponStats.Add("Range:", false);
            weaponStats.Add("Skill:", false);
            weaponStats.Add("Damage:", false);

            plane = new PlaneRender(this.BWGame, camera);

            base.LoadContent();
        }

        #region Enable/Disable
        /// <summary>
        /// Passes the new Enabled state on to the figure whenever a figure is loaded.
        /// </summary>
        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            if (Unit != null)
            {
                Unit.Enable(Enabled);
            }

            base.OnEnabledChanged(sender, args);
        }
        #endregion

        public override void Update(GameTime gameTime)
        {
            menu.Set("< Name > " + Unit.Name, 0);
            menu.Set("< Minifig Type > " + Unit.Type.UnitType, 1);
           
            // Writes body part rows from index 2 upward. With four body parts, rows 2 to 5 are
            // parts and the weapon is row 6, which is menu.Count() - 1 for a count of 7.
            for (int i = 2; i < bodypartmenu.Count + 2; i++)
            {
                MenuSelectItem part = bodypartmenu[i - 2];
                menu.Set("< Change " + part.Name + " > " + part.CurrentOptionText(), i);
            }
            menu.Set("< Change Weapon > " + weaponmenu.CurrentOptionText(), menu.Count() - 1);

            stats.Set("Cost:" + Unit.Type.CP, 0);
            stats.Set("Skill:" + Unit.Type.Skill, 1);
            stats.Set("Move:" + Unit.Type.Move, 2);
            stats.Set("Armour:" + Unit.Type.Armour, 3);

            weaponStats.Set("Cost:" + Unit.WeaponCost, 0);
            weaponStats.Set("Range:" + Unit.WeaponRange, 1);
            weaponStats.Set("Skill:" + Unit.WeaponSkill, 2);
            weaponStats.Set("Damage:" + Unit.WeaponDamage, 3);
            
            KeyboardState kbAction = GetDeltaKBState();

            //Escape
            if (kbAction.IsKeyDown(Keys.Escape))
            {
                // A figure with an empty name, such as a fresh one from NewUnit, is dropped rather
                // than added. The Contains check stops a figure loaded by SetUnit from being added
                // twice.
                if (Unit.Name.Length > 0)
                {
                    
                    List<BrickGroup> units = ArmyEditor.currentArmy.Units;
                        if (!units.Contains(Unit))
                        {
                            units.Add(Unit);
                        }                  
                    }

                BWGame.ArmyEditor();
            }

            //Name Edit
            if (menu.SelectedItem == 0)
            {
                Keys[] pressedKeys = GetDeltaKBState().GetPressedKeys();
                Unit.Name = menu.Edit(Unit.Name, pressedKeys);
            }

            if (GetDeltaMouseState().LeftButton == ButtonState.Pressed)
            {
                int itemSelected = menu.MouseSelect();

                if (itemSelected == oldItemSelected)
                {
                    switch (itemSelected)
                    {

                        //Change minifig type
                        case 1:
                            {
                                // Toggles between the "Unit" and "Hero" entries of
                                // ItemStatsDB.UnitTypes; any type other than "Unit" switches back
                                // to "Unit".
                                if (Unit.Type.UnitType.Equals("Unit"))
                                {
                                    Unit.Type = ItemStatsDB.UnitTypes["Hero"];
                                }
                                else
                                {
                                    Unit.Type = ItemStatsDB.UnitTypes["Unit"];
                                }
                                menu.Set("< Minifig Type > " + Unit.Type.UnitType, 1);
                                break;
                            }
                    }

                    // Excludes the name row, the type row and the weapon row, so itemSelected - 2
                    // always indexes bodypartmenu.
                    if (itemSelected > 1 && itemSelected < menu.Count() - 1)
                    {
                        //Change individual pieces.
                        MenuSelectItem mp = bodypartmenu[itemSelected - 2];
                        // Whatever ClickNext returns after advancing is passed as the new model
                        // for that body part.
                        Unit.SetModel(mp.Name, mp.ClickNext());
                    }
                    else if (itemSelected == menu.Count() - 1)
                    {
                        weaponmenu.ClickNext();
                        // Weapons are matched by display name, so two weapons sharing a name would
                        // resolve to one entry.
                        string wpname = weaponmenu.CurrentOptionText();
                        WeaponInfo wpinfo = ModelDBXml.WeaponByName(wpname);
                        Unit.SetWeapon(wpinfo);

                        if (wpinfo.Sound != null)
                        {
                            // The weapon's sound is loaded from the "Audio/" folder and played as
                            // a preview when one is set.
                            SoundEffect effect = BWGame.Content.Load<SoundEffect>("Audio/" + wpinfo.Sound);
                            effect.Play();
                        }

                    }
                }

                oldItemSelected = itemSelected;

                // The palette is hit-tested on every left click, independently of the left menu.
                int colorSelected = colorMenu.MouseSelect();

                //Clear
                if (colorSelected == 0)
                {
                    transparency.ClickNext();
                    colorMenu.Set("< " + transparency.CurrentOptionText() + " >", 0);
                }

                // SelectedItem stays on the last chosen left-menu row after a click in the
                // palette. Clicking a part row and then a color therefore paints that part.
                int currentPart = menu.SelectedItem;

                // Row 0 (the name) is excluded, and so is the palette's transparency toggle at
                // index 0.
                if (currentPart > 0 && currentPart < menu.Count() && colorSelected > 0 && colorSelected < colorMenu.Count())
                {
                    SetPartColor(currentPart);
                }

            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Sets the color for the selected part in the minifig editor based on the menu selection.
        /// </summary>
        /// <param name="part">Index of the currently selected part in the minifig editor menu.</param>
        private void SetPartColor(int part)
        {
            // Row 1 (minifig type) colors every brick on the figure, the last row colors only the
            // weapon, and any other row colors its own body part.
            List<ModelComponent> parts = new List<ModelComponent>();
            if (part == 1)
            {
                parts.AddRange(Unit.Bricks.Values);
            }
            else if (part == menu.Count() - 1)
            {
                parts.Add(Unit.Bricks["Weapon"]);
            }
            else
            {
                MenuSelectItem mp = bodypartmenu[part - 2];
                parts.Add(Unit.Bricks[mp.Name]);

            }
            colorMenu.MouseSelect();

            foreach (ModelComponent brick in parts)
            {
                Color selectedColor = ColorParser.Parse(colorMenu.SelectedValue());
                if (transparency.CurrentOptionText().Equals("Clear"))
                {
                    // Alpha 128 is roughly half opacity, and it applies to every brick in the
                    // list.
                    selectedColor.A = 128;
                }
                brick.ColorTint = selectedColor;
            }
        }

        public override void Draw(GameTime gameTime)
        {
            BeginDraw(gameTime);

            // The reflected figure is drawn first and the plane after it; the figure itself is
            // drawn last, after the menus.
            Unit.DrawReflected(gameTime, 1f, 0.5f, GraphicsOptions.ShaderSetting);
            plane.DrawPlane();

            menu.Draw();
            stats.Draw();
            colorMenu.Draw();
            weaponStats.Draw();                 

            Unit.Draw(gameTime, 1f, 0.5f, GraphicsOptions.ShaderSetting);

            EndDraw(gameTime);
        }

        public void NewUnit()
        {
            // The figure starts with an empty name, so Escape discards it unless the player types
            // a name.
            Unit = new Minifig(this.ArmyEditor.currentArmy, ItemStatsDB.UnitTypes["Unit"], "", BWGame, this.ArmyEditor.DummyTerrain, camera);
            Unit.DefaultModelParts();
            SelectCurrent();
        }

        public void SetUnit(Minifig figure)
        {
            // The figure is edited in place. Escape leaves it in the list without adding a
            // duplicate.
            Unit = figure;
            SelectCurrent();
        }
    }
}
