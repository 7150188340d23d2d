/*
 * Game component that draws a texture with its top-left corner at the mouse position; a DrawOrder
 * of 100 places it after components with a lower draw order.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace BrikWars
{
    public class Cursor : DrawableGameComponent
    {
        private Texture2D cursorTexture;
        private SpriteBatch Batch;
        public Cursor(Game game, string cursorTextureName) : base(game)
        {
            cursorTexture = Game.Content.Load<Texture2D>(cursorTextureName);
            cursorTexture.Name = cursorTextureName;
            Batch =  new SpriteBatch(game.GraphicsDevice);
            this.DrawOrder = 100;
        }

        /// <summary>
        /// Keeps Visible tied to Enabled, so disabling the cursor also hides it.
        /// </summary>
        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            this.Visible = this.Enabled;
            base.OnEnabledChanged(sender, args);
        }
        
        public override void Draw(GameTime gameTime)
        {
            // Mouse state is read at draw time, so the cursor follows the latest position.
            if (cursorTexture != null)
            {
                Batch.Begin();
                Batch.Draw(cursorTexture, new Vector2(Microsoft.Xna.Framework.Input.Mouse.GetState().X, Microsoft.Xna.Framework.Input.Mouse.GetState().Y), Color.White);
                Batch.End();
            }
            base.Draw(gameTime);
        }
    }
}
