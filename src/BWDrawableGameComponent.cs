/*
 * An abstract base for XNA drawable screens that loads an optional background texture and cursor,
 * keeps last-frame keyboard and mouse snapshots, and supplies edge-detected input per frame.
 * LoadContent creates the sprite batch and the first snapshots, and Update overwrites them each
 * tick, so subclasses must read GetDeltaKBState or GetDeltaMouseState before calling base.Update
 * or they compare the state with itself and see nothing new. OnEnabledChanged ties visibility and
 * the cursor to Enabled. Menus built with CreateMenu are kept so OnScreenChange can reposition
 * them. BeginDraw prepares and clears the frame, and EndDraw runs the base draw.
 */
namespace BrikWars
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    public abstract class BWDrawableGameComponent : DrawableGameComponent
    {
        public string CursorTextureName = null;
        public string BackgroundTexture = null;

        /// <summary>
        /// Each read polls the keyboard again, so these reflect the live state rather than the
        /// frame snapshot.
        /// </summary>
        public bool CtrlKeyPressed { get { var kbs = Keyboard.GetState(); return kbs.IsKeyDown(Keys.LeftControl) || kbs.IsKeyDown(Keys.RightControl); } }
        public bool AltKeyPressed  { get { var kbs = Keyboard.GetState(); return kbs.IsKeyDown(Keys.LeftAlt) || kbs.IsKeyDown(Keys.RightAlt); } }
        public bool ShiftKeyPressed { get { var kbs = Keyboard.GetState(); return kbs.IsKeyDown(Keys.LeftShift) || kbs.IsKeyDown(Keys.RightShift); } }

        public Color BackgroundColor;
        public BrikWars BWGame;

        protected SpriteBatch Batch;

        private Texture2D background;

        /// <summary>
        /// Snapshots taken at the last Update or enable change; both delta methods compare the
        /// current state against these.
        /// </summary>
        private KeyboardState OldKBState;
        private MouseState OldMouseState;
        private Cursor cursor;

        protected FPSCalculator fpsCalc;

        protected List<Menu> Menus = new List<Menu>();

        public BWDrawableGameComponent(BrikWars game)
            : base(game)
        {
            BWGame = game;
            fpsCalc = new FPSCalculator();
        }

        protected override void LoadContent()
        {
            // A null or empty name skips loading and leaves background null, so BeginDraw shows
            // only the clear colour.
            if (BackgroundTexture != null && BackgroundTexture.Length > 0)
            {
                background = Game.Content.Load<Texture2D>(BackgroundTexture);
                background.Name = BackgroundTexture;
            }

            if (CursorTextureName != null && CursorTextureName.Length > 0)
            {
                cursor = new Cursor(Game, CursorTextureName);
                // The cursor is its own game component, so it updates and draws itself; its
                // Enabled then follows this component's.
                Game.Components.Add(cursor);
            }

            Batch = new SpriteBatch(GraphicsDevice);

            OldKBState = Keyboard.GetState();
            OldMouseState = Mouse.GetState();

            base.LoadContent();
        }

        protected override void OnEnabledChanged(object sender, EventArgs args)
        {
            // A disabled screen is also hidden, so it stops drawing.
            Visible = Enabled;

            if (cursor != null)
                cursor.Enabled = Enabled;

            // Re-snapshotting here means a key held across the switch, such as the one that opened
            // this screen, is not reported as a fresh press on the first frame.
            OldKBState = Keyboard.GetState();
            OldMouseState = Mouse.GetState();

            base.OnEnabledChanged(sender, args);
        }

        public override void Update(GameTime gameTime)
        {
            fpsCalc.Update(gameTime);

            // Overwrites the snapshots for the next tick, which is why subclass overrides must
            // read deltas before calling this.
            OldKBState = Keyboard.GetState();
            OldMouseState = Mouse.GetState();

            base.Update(gameTime);
        }

        public virtual void OnScreenChange()
        {            
            foreach (Menu menu in Menus)
            {
                menu.UpdateScreenPos();
            }
        }

        protected Menu CreateMenu(SpriteFont font, MenuLocationX x, MenuLocationY y, int width, int height)
        {
            return CreateMenu(font, x, y, width, height, 0);
        }

        protected Menu CreateMenu(SpriteFont font, MenuLocationX x, MenuLocationY y, int width, int height, int yoffset)
        {
            // Registering the menu lets OnScreenChange update its screen position later.
            Menu menu = new Menu(BWGame, font, x, y, width, height, yoffset);
            Menus.Add(menu);
            return menu;
        }

        /// <summary>
        /// Check for keyboard keys that are newly pressed in this frame
        /// </summary>
        protected KeyboardState GetDeltaKBState()
        {
            List<Keys> keys = new List<Keys>();
            KeyboardState kbs = Keyboard.GetState();

            foreach (Keys key in kbs.GetPressedKeys())
            {
                // A key counts only if it was up in the snapshot, so held keys drop out.
                if (OldKBState.IsKeyUp(key))
                {
                    keys.Add(key);
                }
            }

            // The result is a synthetic state whose IsKeyDown is true only for keys pressed since
            // the snapshot.
            return new KeyboardState(keys.ToArray());
        }

        /// <summary>
        /// Check the difference between the current mouse state and the old one
        /// </summary>
        protected MouseState GetDeltaMouseState()
        {
            MouseState state = Mouse.GetState();

            // Pressed only on the frame the button goes down; held and released both give
            // Released.
            ButtonState leftButton = (state.LeftButton == ButtonState.Pressed && OldMouseState.LeftButton != ButtonState.Pressed ? ButtonState.Pressed : ButtonState.Released);
            ButtonState middleButton = (state.MiddleButton == ButtonState.Pressed && OldMouseState.MiddleButton != ButtonState.Pressed ? ButtonState.Pressed : ButtonState.Released);
            ButtonState rightButton = (state.RightButton == ButtonState.Pressed && OldMouseState.RightButton != ButtonState.Pressed ? ButtonState.Pressed : ButtonState.Released);

            ButtonState xButton1 = (state.XButton1 == ButtonState.Pressed && OldMouseState.XButton1 != ButtonState.Pressed ? ButtonState.Pressed : ButtonState.Released);
            ButtonState xButton2 = (state.XButton2 == ButtonState.Pressed && OldMouseState.XButton2 != ButtonState.Pressed ? ButtonState.Pressed : ButtonState.Released);

            // Position and wheel fields carry movement since the snapshot, not absolute values: a
            // pointer moving from (100,50) to (110,45) gives X=10, Y=-5.
            return new MouseState(state.X - OldMouseState.X, state.Y - OldMouseState.Y,
                state.ScrollWheelValue - OldMouseState.ScrollWheelValue, leftButton, middleButton, rightButton, xButton1, xButton2);
        }

        public void BeginDraw(GameTime gameTime)
        {
            //need to modify render states to allow for 3D drawing
            GraphicsDevice.RenderState.CullMode = CullMode.None;
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            GraphicsDevice.RenderState.AlphaBlendEnable = true;
            GraphicsDevice.RenderState.AlphaTestEnable = true;

            //clear previous frame
            GraphicsDevice.Clear(BackgroundColor);

            if (background != null)
            {
                Batch.Begin();
                // The background is stretched over the whole viewport whatever its own size.
                Rectangle r = new Rectangle(0, 0, GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
                Batch.Draw(background, r, Color.White);
                Batch.End();
            }
        }

        public void EndDraw(GameTime gameTime)
        {
            // Calls the base Draw directly, so a subclass Draw override is not re-entered from
            // here.
            base.Draw(gameTime);
        }



    }
}
