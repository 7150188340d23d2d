/*
 * Runs the army-building screen: a left-hand action menu, a right-hand list of the current army's
 * units, and an editable file-name row at the top right. Each Update reads the keyboard and mouse
 * state, returns to the main menu on Escape, and turns a left click on the action menu into one
 * action by its index: open an editor, delete or clear units, or load or save under the typed
 * name. Draw rebuilds the unit list from currentArmy.Units every frame, so list rows and Units
 * indices always line up. Loading needs the minifigEditor and constructEditor fields assigned
 * first, and DummyTerrain is created in LoadContent.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrikWars
{
    public class ArmyEditor : BWDrawableGameComponent
    {
        #region State
        /// <summary>
        /// Index of the last army-list row hit by a mouse click; it stays -1 until one is.
        /// </summary>
        private int currentSelected = -1;
        /// <summary>
        /// File name used by Load Army and Save Army, typed in while the name row is selected and
        /// shown after the "&lt; Army &gt; " label.
        /// </summary>
        private string armyFile = "";
        #endregion


        public ArmyEditor(BrikWars game) : base(game)
        {
            BackgroundTexture = "title_background";
            CursorTextureName = "cursor";
            // The army exists from construction on, so Update and Draw can read its Units before
            // anything is loaded.
            currentArmy = new Army(game);
        }

        #region Graphics

        #region Load Content
        SpriteFont menuFont;
        Menu menuArmyName;
        Menu menuAction;
        Menu armyList;
        SpriteFont listFont;

        protected override void LoadContent()
        {
            menuFont = BWGame.Content.Load<SpriteFont>("Fonts/menu_large");
            listFont = BWGame.Content.Load<SpriteFont>("Fonts/Arial10");

            // The order of these Add calls fixes the indices that Update switches on (0 New
            // Minifig to 6 Clear Army), so reordering them changes which action a click runs.
            menuAction = this.CreateMenu(menuFont, MenuLocationX.Left, MenuLocationY.Middle, 320, 440);
            menuAction.Add("New Minifig");
            menuAction.Add("New Construct");
            menuAction.Add("Edit Unit");
            menuAction.Add("Delete Unit");
            menuAction.Add("Load Army");
            menuAction.Add("Save Army");
            menuAction.Add("Clear Army");

            menuArmyName = this.CreateMenu(listFont, MenuLocationX.Right, MenuLocationY.Top, 360, 20, 100);
            menuArmyName.Add("< Army > "+armyFile);
            menuArmyName.BackgroundColor = Color.Wheat;
            menuArmyName.DrawBackground = true;

            armyList = this.CreateMenu(listFont, MenuLocationX.Right, MenuLocationY.Middle, 360, 440, 60);
            armyList.BackgroundColor = Color.Wheat;
            armyList.DrawBackground = true;
            armyList.Title = "Army Units";

            // Units loaded from file are given this flat grass terrain, since the editor has no
            // battle map of its own.
            DummyTerrain = new Terrain(BWGame, new Camera(GraphicsDevice));
            DummyTerrain.DefaultTextureFile = "grass";
            DummyTerrain.SetHeightMap(10, 0, 1000);


            base.LoadContent();
        }
        #endregion 

        #region Event: EnabledChanged
        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            // When state is changed clear any cursor selections

            if(menuAction!=null)
                this.menuAction.ClearSelection();
            // Enabled can change before LoadContent has created the menus, hence the null checks.
            if (this.armyList != null)
                this.armyList.ClearSelection();

            base.OnEnabledChanged(sender, args);
        }
        #endregion

        #region Update
        public override void Update(GameTime gameTime)
        {
            KeyboardState keys = GetDeltaKBState();
            if (keys.IsKeyDown(Keys.Escape))
            {
                BWGame.MainMenu();
            }
           
            // The row text is refreshed every frame so that typed characters show at once.
            menuArmyName.Set("< Army > " + armyFile, 0);
            if (menuArmyName.SelectedItem == 0)
            {
                // Keystrokes go to the name only while row 0 of the name menu is selected.
                Keys[] pressedKeysNow = GetDeltaKBState().GetPressedKeys();
                armyFile = menuArmyName.Edit(armyFile, pressedKeysNow);
            }

            // Check for Clicking
            if (GetDeltaMouseState().LeftButton == ButtonState.Pressed)
            {
                // The index under the cursor picks the case below; any other value matches no case
                // and does nothing.
                int choice = menuAction.MouseSelect();
                switch (choice)
                {
                    case 0:
                        BWGame.MinifigEditor(null);
                        break;
                    case 1:
                        BWGame.ConstructEditor(null);
                        break;
                    case 2:
                        // The selected row is used directly as an index into Units, which holds
                        // because Draw fills armyList in Units order.
                        if (armyList.SelectedItem > -1)
                        {
                            BrickGroup unit = currentArmy.Units[armyList.SelectedItem];
                            // UnitType picks both the editor and the cast; the Minifig and
                            // Construct constructors set it to match their class.
                            if(unit.UnitType == BrickGroup.UNIT_Minifig)
                                BWGame.MinifigEditor((Minifig)unit);   
                            else if(unit.UnitType == BrickGroup.UNIT_Construct)
                                BWGame.ConstructEditor((Construct)unit);
                        }
                        break;
                    case 3:
                        if (armyList.SelectedItem > -1)
                            currentArmy.Units.RemoveAt(armyList.SelectedItem);
                        break;
                    case 4:
                        // Loaded units get the dummy terrain and the two editors' cameras, so both
                        // editor fields must be assigned before this runs.
                        currentArmy.LoadFile(armyFile, DummyTerrain, minifigEditor.camera, constructEditor.camera);
                        break;
                    case 5:
                        currentArmy.SaveFile(armyFile);
                        break;
                    case 6:
                        currentArmy.Units.Clear();
                        break;
                }

                // A click on the name row selects it, which turns on name editing in the block
                // above from the next frame.
                menuArmyName.SelectedItem = menuArmyName.MouseSelect();
                int mouseNow = armyList.MouseSelect();
                if (mouseNow >= 0)
                    currentSelected = mouseNow;
            }
                     
            base.Update(gameTime);
        }
        #endregion

        #region Draw
        public MinifigEditor minifigEditor;
        public ConstructEditor constructEditor;
        public Terrain DummyTerrain;
        public Army currentArmy;

        public override void Draw(GameTime gameTime)
        {
            BeginDraw(gameTime);

            string txt = "ARMY EDITOR";
            Vector2 size = menuFont.MeasureString(txt);
            // Centred horizontally, 20 pixels from the top.
            Vector2 pos = new Vector2((GraphicsDevice.Viewport.Width - size.X) / 2, 20);
            
            Batch.Begin();
            // A white copy up-left and a gray copy down-right under the black text give the title
            // an embossed look.
            Batch.DrawString(menuFont, txt, pos - new Vector2(2, 2), Color.White);
            Batch.DrawString(menuFont, txt, pos + new Vector2(2, 2), Color.Gray);
            Batch.DrawString(menuFont, txt, pos, Color.Black);
            Batch.End();

            // The list is cleared and refilled each frame, so deletions and loads show at once.
            armyList.Clear();
            foreach (BrickGroup unit in currentArmy.Units)
            {
                armyList.Add(unit.ToString());
            }
            armyList.Draw();
            menuArmyName.Draw();
            menuAction.Draw();

            EndDraw(gameTime);
        }
        #endregion

        #endregion
    }
}
