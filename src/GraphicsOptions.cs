/*
 * Runs a menu screen where the player cycles resolution, fullscreen, shader mode, bump maps and
 * reflections, and pushes the choices to the graphics device manager. The last three choices are
 * also stored in static fields, which other components read without a reference to this screen;
 * MinifigEditor, for example, passes ShaderSetting to its draw calls. LoadContent builds the menu
 * and its five select items, then Load restores saved values and SetScreen applies them. Each
 * Update refreshes the labels and advances an item when its row is clicked. Escape calls Save and
 * returns to the main menu; Save and Load share one fixed five-line order.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System.IO;

namespace BrikWars
{
    public class GraphicsOptions : BWDrawableGameComponent
    {
        /// <summary>
        /// Used both for the menu rows and for the centred title in Draw.
        /// </summary>
        SpriteFont menuFont;

        /// <summary>
        /// Rows 0 to 4 are added in the same order as the cases in Update's switch, so reordering
        /// the Add calls changes which setting each row controls.
        /// </summary>
        Menu menu;

        /// <summary>
        /// Resolution values have the form "WIDTHxHEIGHT" because SetScreen splits them on 'x' and
        /// parses both halves as integers.
        /// </summary>
        MenuSelectItem screenRes;
        MenuSelectItem fullScreen;
        MenuSelectItem shaderMode;
        MenuSelectItem noiseTex;
        MenuSelectItem reflections;

        /// <summary>
        /// The file holds one option value per line, in the order Save writes them.
        /// </summary>
        string saveFile = "options.xml";
        /// <summary>
        /// Keeps ShaderMode.Basic until LoadContent runs SetScreen; after that it always mirrors
        /// shaderMode's value, either 1 or 2.
        /// </summary>
        public static int ShaderSetting = ShaderMode.Basic;

        public static Color MyArmyColor = Color.Red;
        public static Color EnemyArmyColor = Color.Blue;

        /// <summary>
        /// These defaults hold only until SetScreen copies the menu's values into them.
        /// </summary>
        public static bool NoiseTexture = true;
        public static bool Reflections = true;

        public GraphicsOptions(BrikWars game)
            : base(game)
        {            
            BackgroundTexture = "title_background";
            CursorTextureName = "cursor";

        }

        /// <summary>
        /// Writes each item's option value rather than its display text, so a line holds "True"
        /// instead of "Yes". The write order must match the read order in Load.
        /// </summary>
        private void Save()
        {
            FileStream fs;

            if (File.Exists(saveFile))
            {
                fs = File.OpenWrite(saveFile);
            }
            else
            {
                fs = File.Create(saveFile);
            }

            StreamWriter sw = new StreamWriter(fs);

            sw.WriteLine(screenRes.CurrentOptionValue());
            sw.WriteLine(fullScreen.CurrentOptionValue());
            sw.WriteLine(shaderMode.CurrentOptionValue());
            sw.WriteLine(noiseTex.CurrentOptionValue());
            sw.WriteLine(reflections.CurrentOptionValue());

            // The writer is never disposed, and the underlying stream is closed directly, so
            // without this Flush the buffered lines would never reach the file.
            sw.Flush();
            fs.Close();
            fs.Dispose();
        }

        /// <summary>
        /// Reads the lines in Save's order and selects the matching option in each item. Any
        /// exception, such as a missing file on the first run, is logged, and the items keep their
        /// current selection.
        /// </summary>
        private void Load()
        {
            try
            {
                using (FileStream fs = File.OpenRead(saveFile))
                {
                    StreamReader sr = new StreamReader(fs);

                    screenRes.SelectByValue(sr.ReadLine());
                    fullScreen.SelectByValue(sr.ReadLine());
                    shaderMode.SelectByValue(sr.ReadLine());
                    noiseTex.SelectByValue(sr.ReadLine());
                    reflections.SelectByValue(sr.ReadLine());
                }
            }
            catch (Exception e)
            {
                DebugLog.Write(e);
            }
        }

        protected override void LoadContent()
        {
            menuFont = Game.Content.Load<SpriteFont>("Fonts/menu_large");
            // The menu is half the viewport wide minus 20 pixels and 160 pixels shorter than the
            // viewport.
            menu = CreateMenu(menuFont, MenuLocationX.Left, MenuLocationY.Middle, GraphicsDevice.Viewport.Width / 2 - 20, GraphicsDevice.Viewport.Height - 160);

            menu.Add("< Screen Resolution >");
            menu.Add("< Fullscreen >");
            menu.Add("< Graphics >");
            menu.Add("< Bump Maps >");
            menu.Add("< Reflections >");


            screenRes = new MenuSelectItem();
            screenRes.Add("800x600");
            screenRes.Add("1024x768");
            screenRes.Add("1280x800");
            screenRes.Add("1600x1200");
            screenRes.Add("1920x1200");

            fullScreen = new MenuSelectItem();
            // The first argument is the stored value and the second is the text shown; SetScreen
            // passes the value to bool.Parse, so it must stay "True" or "False".
            fullScreen.Add("True", "Yes");
            fullScreen.Add("False", "No");

            shaderMode = new MenuSelectItem();
            // These values go to int.Parse to set ShaderSetting.
            shaderMode.Add("1", "XNA");
            shaderMode.Add("2", "BrikWars");


            noiseTex = new MenuSelectItem();
            noiseTex.Add("True", "On");
            noiseTex.Add("False", "Off");

            reflections = new MenuSelectItem();
            reflections.Add("True", "On");
            reflections.Add("False", "Off");

            // The items must exist before Load can select saved values, and Load must run before
            // SetScreen, so the saved settings rather than the first options are applied at
            // start-up.
            Load();
            SetScreen();

            base.LoadContent();
        }

        public override void Update(GameTime gameTime)
        {
           // Labels are rebuilt every frame, so a change made by a click shows up on the next
           // Update.
           menu.Set("< Screen Resolution >" + screenRes.CurrentOptionText(), 0);
           menu.Set("< Fullscreen > " + fullScreen.CurrentOptionText(), 1);
           menu.Set("< Graphics > " + shaderMode.CurrentOptionText(), 2);
           menu.Set("< Bump Maps > " + noiseTex.CurrentOptionText(), 3);
           menu.Set("< Reflections > " + reflections.CurrentOptionText(), 4);
          
            KeyboardState kbAction = GetDeltaKBState();

            //Escape
            if (kbAction.IsKeyDown(Keys.Escape))
            {
                // Saving here is the only place settings are written, so changes persist only when
                // the screen is left with Escape.
                Save();
                BWGame.MainMenu();
            }

            if (GetDeltaMouseState().LeftButton == ButtonState.Pressed)
            {
                // Only indices 0 to 4 match a case; any other value returned by MouseSelect falls
                // through and changes nothing.
                int itemSelected = menu.MouseSelect();
                switch (itemSelected)
                {
                    case 0:
                        {
                            screenRes.ClickNext();
                            // Only resolution and fullscreen need the back buffer rebuilt. The
                            // other three cases just update their static field.
                            SetScreen(); 
                            break;
                        }

                    case 1:
                        {
                            fullScreen.ClickNext();
                            SetScreen();
                            break;
                        }

                    case 2:
                        {
                            shaderMode.ClickNext();
                            ShaderSetting = int.Parse(shaderMode.CurrentOptionValue());
                            break;
                        }

                    case 3:
                        {
                           noiseTex.ClickNext();
                           NoiseTexture = bool.Parse(noiseTex.CurrentOptionValue());
                           break;
                        }

                    case 4:
                        {
                           reflections.ClickNext();
                           Reflections = bool.Parse(reflections.CurrentOptionValue());
                           break;
                        }
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Applies the selected mode to the device manager and then lets every component react. For
        /// example, "1024x768" splits into "1024" and "768", which become the preferred back buffer
        /// width and height. Multisampling is always requested.
        /// </summary>
        private void SetScreen()
        {
            string[] imageRes = screenRes.CurrentOptionValue().Split('x');
            BWGame.GDM.PreferredBackBufferWidth = int.Parse(imageRes[0]);
            BWGame.GDM.PreferredBackBufferHeight = int.Parse(imageRes[1]);
            BWGame.GDM.IsFullScreen = bool.Parse(fullScreen.CurrentOptionValue());
            BWGame.GDM.PreferMultiSampling = true;
            BWGame.GDM.ApplyChanges();

            // These are re-read so values restored by Load reach the static fields at start-up.
            ShaderSetting = int.Parse(shaderMode.CurrentOptionValue());
            NoiseTexture = bool.Parse(noiseTex.CurrentOptionValue());
            Reflections = bool.Parse(reflections.CurrentOptionValue());

            // Components that are not BWDrawableGameComponent fail the cast and are skipped. An
            // exception thrown inside OnScreenChange is swallowed in the same way, so one
            // component cannot stop the others.
            foreach (GameComponent gc in BWGame.Components)
            {
                try
                {
                    ((BWDrawableGameComponent)gc).OnScreenChange();
                }
                catch (Exception)
                {

                }
            }

        }

        public override void Draw(GameTime gameTime)
        {

           

            BeginDraw(gameTime);

            Batch.Begin();
            string text = "GRAPHICS OPTIONS";
            Vector2 size = menuFont.MeasureString(text);
            // Centres the title horizontally 20 pixels from the top. For example, a 300-pixel-wide
            // title on an 800-pixel viewport starts at x = 250.
            Vector2 pos = new Vector2((GraphicsDevice.Viewport.Width - size.X) / 2, 20);
            // The title is drawn white up-left, gray down-right, then black on top, which gives it
            // an embossed edge.
            Batch.DrawString(menuFont, text, pos - new Vector2(2, 2), Color.White);
            Batch.DrawString(menuFont, text, pos + new Vector2(2, 2), Color.Gray);
            Batch.DrawString(menuFont, text, pos, Color.Black);
            Batch.End();

            menu.Draw();

            EndDraw(gameTime);
        }

        
    }
}
