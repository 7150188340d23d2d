/*
 * Runs the full game for tests, stepping frames by hand and feeding it mouse and keyboard input
 * through the static Mouse and Keyboard state. The constructor clears held buttons and keys,
 * initializes, and runs two frames. Each input helper presses, ticks, releases and ticks, so every
 * press lasts at least one frame. Because the input state is static, the assembly runs its tests
 * one at a time.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrikWars.Tests
{
    /// <summary>
    /// The game as Program starts it, driven frame by frame with the player's keys and clicks
    /// </summary>
    public class TestGame : global::BrikWars.BrikWars
    {
        static readonly Keys[] NoModifiers = new Keys[0];

        public TestGame()
        {
            // Keys or buttons left down by an earlier game would otherwise still read as held.
            Keyboard.Down.Clear();
            Mouse.Down.Clear();
            Initialize();
            Frames(2);
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Tick();
            }
        }

        public T Screen<T>() where T : GameComponent
        {
            return Components.OfType<T>().First();
        }

        public int Line(string font)
        {
            // Line height of the font, taken from the measured height of a capital X.
            return (int)Content.Load<SpriteFont>("Fonts/" + font).MeasureString("X").Y;
        }

        /// <summary>
        /// Where to click item number index of a menu whose box starts at (left, top)
        /// </summary>
        public Point Item(string font, int left, int top, int index, bool title)
        {
            int line = Line(font);
            // For example, with a line of 12, a box at (100, 50), item 2 and a title, the point is
            // (104, 50 + 3*12 + 6) = (104, 92), the middle of that item's line.
            return new Point(left + 4, top + (index + (title ? 1 : 0)) * line + line / 2);
        }

        public void Click(Point at, params Keys[] held)
        {
            MoveMouse(at);
            foreach (Keys key in held)
            {
                Keyboard.Press(key, NoModifiers);
            }
            // The press and the release each get their own frame, so the game sees the button go
            // down and then come up.
            Mouse.Press(0);
            Tick();
            Mouse.Release(0);
            foreach (Keys key in held)
            {
                Keyboard.Release(key);
            }
            Tick();
        }

        public void Drag(Point from, Point to, params Keys[] held)
        {
            MoveMouse(from);
            foreach (Keys key in held)
            {
                Keyboard.Press(key, NoModifiers);
            }
            Mouse.Press(0);
            Tick();
            // Moves in ten steps of integer tenths: going from x 0 to 100, step 3 lands at 30 and
            // step 10 lands exactly on the target.
            for (int step = 1; step <= 10; step++)
            {
                MoveMouse(new Point(from.X + (to.X - from.X) * step / 10, from.Y + (to.Y - from.Y) * step / 10));
                Tick();
            }
            Mouse.Release(0);
            foreach (Keys key in held)
            {
                Keyboard.Release(key);
            }
            Tick();
        }

        public void MoveMouse(Point at)
        {
            Mouse.X = at.X;
            Mouse.Y = at.Y;
        }

        public void Key(Keys key, params Keys[] held)
        {
            foreach (Keys modifier in held)
            {
                Keyboard.Press(modifier, NoModifiers);
            }
            // Modifiers get a frame of their own first, so they already read as held when the key
            // goes down.
            Tick();
            Keyboard.Press(key, NoModifiers);
            Tick();
            Keyboard.Release(key);
            foreach (Keys modifier in held)
            {
                Keyboard.Release(modifier);
            }
            Tick();
        }

        public void Type(string text)
        {
            foreach (char c in text)
            {
                if (c == '.')
                {
                    Key(Keys.OemPeriod);
                }
                else if (char.IsDigit(c))
                {
                    Key(Keys.D0 + (c - '0'));
                }
                else if (char.IsUpper(c))
                {
                    // XNA letter keys share the codes of capital letters, so each letter maps to
                    // its key through its upper-case code, with left shift held for capitals.
                    Key((Keys)c, Keys.LeftShift);
                }
                else
                {
                    Key((Keys)char.ToUpper(c));
                }
            }
        }

        /// <summary>
        /// The window pixel where a camera shows a world point
        /// </summary>
        public Point OnScreen(Camera camera, Vector3 world)
        {
            Matrix m = camera.View * camera.Projection;
            Vector3 clip = Vector3.Transform(world, m);
            // Vector3.Transform does not return the w term, so w is computed here for the
            // perspective divide. x and y then go from the -1..1 range to pixels, with y flipped
            // because screen rows run downward.
            float w = world.X * m.M14 + world.Y * m.M24 + world.Z * m.M34 + m.M44;
            Viewport v = GraphicsDevice.Viewport;
            return new Point((int)((clip.X / w + 1) / 2 * v.Width), (int)((1 - clip.Y / w) / 2 * v.Height));
        }
    }
}
