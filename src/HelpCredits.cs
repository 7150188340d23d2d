/*
 * Shows a static help and credits screen. On content load it builds a text menu in the top-left
 * corner on a light grey panel. It draws that menu each frame between BeginDraw and EndDraw, and
 * returns to the main menu when Escape is pressed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;

namespace BrikWars
{
    public class HelpCredits : BWDrawableGameComponent
    {
        SpriteFont menuFont;
        Menu menu;

        public HelpCredits(BrikWars game)
            : base(game)
        {
            this.BackgroundTexture = "title_background";
            this.CursorTextureName = "cursor";
        }

        protected override void LoadContent()
        {
            menuFont = Game.Content.Load<SpriteFont>("Fonts/Arial10");
            menu = CreateMenu(menuFont, MenuLocationX.Left, MenuLocationY.Top, -1, -1);
            menu.BackgroundColor = Color.LightGray;
            menu.DrawBackground = true;

            // The menu must exist before this call, because SetMenuCredits clears and refills it.
            SetMenuCredits();

            base.LoadContent();
        }

        /// <summary>
        /// Clearing first means a repeated call doesn't duplicate the lines; the empty strings act
        /// as spacer lines.
        /// </summary>
        private void SetMenuCredits()
        {
            menu.Clear();
            menu.Add("BrikWars Game for Windows");
            menu.Add("=====================");
            menu.Add("Homepage: http://game-wiki.example/");
            menu.Add("");
            menu.Add("Credits");
            menu.Add("----------");
            menu.Add("Design & Programming");
            menu.Add("  Alex Morgan");
            menu.Add("");
            menu.Add("BrikWars concept, website and all-round goodness");
            menu.Add("  Jordan Reyes, www.game-concept.example");
            menu.Add("");
            menu.Add("3D Models");
            menu.Add("  LDRAW community, www.ldraw.org");
            menu.Add("");
            menu.Add("Libraries & Tools");
            menu.Add("  Microsoft XNA, www.microsoft.com/xna");
            menu.Add("  LDXNA, code.google.com/p/ldxna/ [GPLv3 licence]");
            menu.Add("  lidgren, code.google.com/p/lidgren-network [MIT licence]");
            menu.Add("");
            menu.Add("User Guide");
            menu.Add("----------------");
            menu.Add("Go to http://game-wiki.example/ to read the full user guide");
        }

        /// <summary>
        /// This can fire before LoadContent has created the menu, hence the null check; any
        /// selection left from an earlier visit is dropped.
        /// </summary>
        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            if (menu != null)
            {
                menu.ClearSelection();
            }
            base.OnEnabledChanged(sender, args);
        }

        public override void Update(GameTime gameTime)
        {
            // Escape leaves for the main menu through the game object, and the base Update still
            // runs afterwards.
            if (GetDeltaKBState().IsKeyDown(Keys.Escape))
            {
                BWGame.MainMenu();
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Relies on LoadContent having created the menu.
            BeginDraw(gameTime);

            menu.Draw();

            EndDraw(gameTime);
        }
    }
}
