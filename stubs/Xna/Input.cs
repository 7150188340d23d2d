// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Input): keyboard and mouse read from the game's window
// (Game.Run's form). Keys carries XNA's names with Windows' key codes; gamepads are left out. A key or
// button pressed and released between two frames is still seen down for one frame.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released, Pressed }

    public enum Keys
    {
        None = 0, Back = 8, Tab = 9, Enter = 13, Escape = 27, Space = 32,
        Left = 37, Up = 38, Right = 39, Down = 40, Delete = 46,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftShift = 160, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        OemMinus = 189, OemPeriod = 190, OemTilde = 192
    }

    public struct KeyboardState
    {
        private readonly Keys[] keys;

        public KeyboardState(params Keys[] keys)
        {
            this.keys = keys;
        }

        public bool IsKeyDown(Keys key) { return keys != null && Array.IndexOf(keys, key) >= 0; }
        public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
        public Keys[] GetPressedKeys() { return keys == null ? new Keys[0] : (Keys[])keys.Clone(); }
    }

    public struct MouseState
    {
        private readonly int x, y, scrollWheelValue;
        private readonly ButtonState leftButton, middleButton, rightButton, xButton1, xButton2;

        public MouseState(int x, int y, int scrollWheel, ButtonState leftButton, ButtonState middleButton,
            ButtonState rightButton, ButtonState xButton1, ButtonState xButton2)
        {
            this.x = x;
            this.y = y;
            this.scrollWheelValue = scrollWheel;
            this.leftButton = leftButton;
            this.middleButton = middleButton;
            this.rightButton = rightButton;
            this.xButton1 = xButton1;
            this.xButton2 = xButton2;
        }

        public int X { get { return x; } }
        public int Y { get { return y; } }
        public int ScrollWheelValue { get { return scrollWheelValue; } }
        public ButtonState LeftButton { get { return leftButton; } }
        public ButtonState MiddleButton { get { return middleButton; } }
        public ButtonState RightButton { get { return rightButton; } }
        public ButtonState XButton1 { get { return xButton1; } }
        public ButtonState XButton2 { get { return xButton2; } }
    }

    public static class Keyboard
    {
        internal static readonly HashSet<Keys> Down = new HashSet<Keys>();
        internal static readonly HashSet<Keys> Tapped = new HashSet<Keys>();
        internal static KeyboardState Current = new KeyboardState();

        public static KeyboardState GetState() { return Current; }

        internal static readonly HashSet<Keys> Deferred = new HashSet<Keys>();

        // A key whose modifiers come only as flags of its event (no key event of their own) is seen
        // with them held: the modifiers this frame, the key and the modifiers the next.
        internal static void Press(Keys key, ICollection<Keys> modifiers)
        {
            if (Down.IsSupersetOf(modifiers))
            {
                Down.Add(key);
                Tapped.Add(key);
                return;
            }
            Tapped.UnionWith(modifiers);
            Deferred.UnionWith(modifiers);
            Deferred.Add(key);
        }

        internal static void Release(Keys key)
        {
            Down.Remove(key);
        }

        // Called once a frame by Game.Tick: the state that the frame's Update and Draw read.
        internal static void NextFrame()
        {
            Tapped.UnionWith(Down);
            Keys[] keys = new Keys[Tapped.Count];
            Tapped.CopyTo(keys);
            Tapped.Clear();
            Tapped.UnionWith(Deferred);
            Deferred.Clear();
            Current = new KeyboardState(keys);
        }
    }

    public static class Mouse
    {
        internal static int X, Y, Wheel;
        internal static readonly HashSet<int> Down = new HashSet<int>();
        internal static readonly HashSet<int> Tapped = new HashSet<int>();
        internal static MouseState Current = new MouseState();

        public static MouseState GetState() { return Current; }

        internal static void Press(int button)
        {
            Down.Add(button);
            Tapped.Add(button);
        }

        internal static void Release(int button)
        {
            Down.Remove(button);
        }

        internal static void NextFrame()
        {
            Tapped.UnionWith(Down);
            Current = new MouseState(X, Y, Wheel, State(0), State(1), State(2), State(3), State(4));
            Tapped.Clear();
        }

        private static ButtonState State(int button)
        {
            return Tapped.Contains(button) ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}
