// Stand-in for XNA 3.1 (Microsoft.Xna.Framework): the game loop, its components and the window.
// Run() opens a WinForms window of the back buffer's size titled with the game's assembly name, and
// about 60 times a second updates the enabled components by UpdateOrder and draws the visible ones by
// DrawOrder. Left out: fixed/variable time step settings, the game's own services, gamer services.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Forms = System.Windows.Forms;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime)
        {
            TotalRealTime = totalRealTime;
            ElapsedRealTime = elapsedRealTime;
        }

        /// <summary>
        /// Only real time is kept here; XNA's GameTime also carries TotalGameTime, ElapsedGameTime
        /// and IsRunningSlowly.
        /// </summary>
        public TimeSpan TotalRealTime { get; private set; }
        public TimeSpan ElapsedRealTime { get; private set; }
    }

    public class GameComponent : IDisposable
    {
        private bool enabled = true;
        private int updateOrder;

        public GameComponent(Game game)
        {
            Game = game;
        }

        public Game Game { get; private set; }

        public event EventHandler EnabledChanged;

        public bool Enabled
        {
            get { return enabled; }
            set
            {
                if (enabled != value)
                {
                    enabled = value;
                    OnEnabledChanged(this, EventArgs.Empty);
                }
            }
        }

        public int UpdateOrder
        {
            get { return updateOrder; }
            set { updateOrder = value; }
        }

        public virtual void Initialize() { }

        public virtual void Update(GameTime gameTime) { }

        protected virtual void OnEnabledChanged(object sender, EventArgs args)
        {
            if (EnabledChanged != null)
            {
                EnabledChanged(sender, args);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public class DrawableGameComponent : GameComponent
    {
        private bool visible = true;

        public DrawableGameComponent(Game game)
            : base(game)
        {
        }

        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }

        public int DrawOrder { get; set; }

        public event EventHandler VisibleChanged;

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (visible != value)
                {
                    visible = value;
                    OnVisibleChanged(this, EventArgs.Empty);
                }
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }

        public virtual void Draw(GameTime gameTime) { }

        protected virtual void OnVisibleChanged(object sender, EventArgs args)
        {
            if (VisibleChanged != null)
            {
                VisibleChanged(sender, args);
            }
        }
    }

    public class GameComponentCollection : Collection<GameComponent>
    {
        private readonly Game game;

        internal GameComponentCollection(Game game)
        {
            this.game = game;
        }

        protected override void InsertItem(int index, GameComponent item)
        {
            base.InsertItem(index, item);
            if (game.Initialized)
            {
                item.Initialize();
            }
        }
    }

    public class Game : IDisposable
    {
        private readonly Stopwatch clock = new Stopwatch();
        private TimeSpan lastTick;
        private bool inTick;
        private Forms.Form window;

        public Game()
        {
            Components = new GameComponentCollection(this);
            Content = new ContentManager(new NoServices());
        }

        public GameComponentCollection Components { get; private set; }
        public ContentManager Content { get; set; }
        public GraphicsDevice GraphicsDevice { get; internal set; }
        internal GraphicsDeviceManager Manager { get; set; }
        internal bool Initialized { get; private set; }

        public void Run()
        {
            window = new GameWindowForm();
            window.Text = (Assembly.GetEntryAssembly() ?? GetType().Assembly).GetName().Name;
            ApplyWindowSize();
            Initialize();
            Forms.Timer timer = new Forms.Timer();
            // Frames are driven by a WinForms timer of about 16 ms, so their spacing varies and a
            // late frame is simply skipped; XNA by default runs Update at a fixed 60 per second
            // and calls it several times to catch up.
            timer.Interval = 16;
            timer.Tick += delegate { Tick(); };
            timer.Start();
            Forms.Application.Run(window);
            timer.Stop();
            window = null;
        }

        // One frame: the input of the window, Update, Draw and the picture shown in the window.
        public void Tick()
        {
            if (inTick)
            {
                return;
            }
            inTick = true;
            try
            {
                if (!clock.IsRunning)
                {
                    clock.Start();
                }
                TimeSpan now = clock.Elapsed;
                GameTime gameTime = new GameTime(now, now - lastTick);
                lastTick = now;
                Keyboard.NextFrame();
                Mouse.NextFrame();
                Update(gameTime);
                if (GraphicsDevice != null)
                {
                    Draw(gameTime);
                    if (window != null && !window.IsDisposed)
                    {
                        GraphicsDevice.Present(window);
                    }
                }
            }
            finally
            {
                inTick = false;
            }
        }

        public void Exit()
        {
            if (window != null)
            {
                window.Close();
            }
        }

        protected virtual void Initialize()
        {
            Initialized = true;
            foreach (GameComponent component in Components.ToList())
            {
                component.Initialize();
            }
        }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components.OrderBy(c => c.UpdateOrder).ToList())
            {
                if (component.Enabled)
                {
                    component.Update(gameTime);
                }
            }
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (DrawableGameComponent component in Components.OfType<DrawableGameComponent>().OrderBy(c => c.DrawOrder).ToList())
            {
                if (component.Visible)
                {
                    component.Draw(gameTime);
                }
            }
        }

        internal void ApplyWindowSize()
        {
            if (window == null || GraphicsDevice == null)
            {
                return;
            }
            bool fullScreen = Manager != null && Manager.IsFullScreen;
            window.FormBorderStyle = fullScreen ? Forms.FormBorderStyle.None : Forms.FormBorderStyle.FixedSingle;
            // Full screen here is only a borderless window at the top-left corner, sized to the
            // back buffer; XNA switches the display mode.
            if (fullScreen)
            {
                window.StartPosition = Forms.FormStartPosition.Manual;
                window.Location = new System.Drawing.Point(0, 0);
            }
            window.ClientSize = new System.Drawing.Size(GraphicsDevice.Viewport.Width, GraphicsDevice.Viewport.Height);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (GameComponent component in Components.ToList())
                {
                    component.Dispose();
                }
            }
        }

        private sealed class NoServices : IServiceProvider
        {
            public object GetService(Type serviceType) { return null; }
        }
    }

    public class GraphicsDeviceManager
    {
        private readonly Game game;

        public GraphicsDeviceManager(Game game)
        {
            this.game = game;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
            game.Manager = this;
            // The device is made as soon as the manager is built, so the game's constructor can
            // already use it; in XNA, GraphicsDevice stays null until Run creates the device.
            game.GraphicsDevice = new GraphicsDevice(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }
        /// <summary>
        /// PreferMultiSampling is stored but has no effect in this stub, while XNA asks the device
        /// for multisampling.
        /// </summary>
        public bool PreferMultiSampling { get; set; }

        public void ApplyChanges()
        {
            game.GraphicsDevice.Resize(PreferredBackBufferWidth, PreferredBackBufferHeight);
            game.ApplyWindowSize();
        }
    }

    // The window: a form whose keyboard and mouse events feed Keyboard and Mouse.
    internal sealed class GameWindowForm : Forms.Form
    {
        public GameWindowForm()
        {
            KeyPreview = true;
            MaximizeBox = false;
            SetStyle(Forms.ControlStyles.AllPaintingInWmPaint | Forms.ControlStyles.Opaque, true);
        }

        protected override bool ProcessCmdKey(ref Forms.Message msg, Forms.Keys keyData)
        {
            return false;
        }

        protected override bool IsInputKey(Forms.Keys keyData)
        {
            return true;
        }

        protected override void OnKeyDown(Forms.KeyEventArgs e)
        {
            Keyboard.Press(ToXna(e.KeyCode), Modifiers(e.Modifiers));
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        protected override void OnKeyUp(Forms.KeyEventArgs e)
        {
            Keyboard.Release(ToXna(e.KeyCode));
            e.Handled = true;
        }

        protected override void OnDeactivate(EventArgs e)
        {
            Keyboard.Down.Clear();
            base.OnDeactivate(e);
        }

        private static List<Keys> Modifiers(Forms.Keys modifiers)
        {
            List<Keys> keys = new List<Keys>();
            if ((modifiers & Forms.Keys.Shift) != 0) keys.Add(Keys.LeftShift);
            if ((modifiers & Forms.Keys.Control) != 0) keys.Add(Keys.LeftControl);
            if ((modifiers & Forms.Keys.Alt) != 0) keys.Add(Keys.LeftAlt);
            return keys;
        }

        private static Keys ToXna(Forms.Keys key)
        {
            switch (key)
            {
                // Shift, Control and Alt always map to their left keys here, also in Modifiers,
                // while XNA reports the left and right keys apart.
                case Forms.Keys.ShiftKey: return Keys.LeftShift;
                case Forms.Keys.ControlKey: return Keys.LeftControl;
                case Forms.Keys.Menu: return Keys.LeftAlt;
                default: return (Keys)(int)key;
            }
        }

        protected override void OnMouseMove(Forms.MouseEventArgs e)
        {
            Mouse.X = e.X;
            Mouse.Y = e.Y;
        }

        protected override void OnMouseDown(Forms.MouseEventArgs e)
        {
            Mouse.X = e.X;
            Mouse.Y = e.Y;
            Mouse.Press(Button(e.Button));
            Keyboard.Tapped.UnionWith(Modifiers(Forms.Control.ModifierKeys));
        }

        protected override void OnMouseUp(Forms.MouseEventArgs e)
        {
            Mouse.Release(Button(e.Button));
        }

        protected override void OnMouseWheel(Forms.MouseEventArgs e)
        {
            Mouse.Wheel += e.Delta;
        }

        private static int Button(Forms.MouseButtons button)
        {
            switch (button)
            {
                case Forms.MouseButtons.Left: return 0;
                case Forms.MouseButtons.Middle: return 1;
                case Forms.MouseButtons.Right: return 2;
                case Forms.MouseButtons.XButton1: return 3;
                default: return 4;
            }
        }
    }
}
