// Stand-in for XNA 3.1 (Microsoft.Xna.Framework.Graphics): Color, packed as XNA 3.1 packs it
// (0xAARRGGBB), and PackedVector.Rgba32. Only the named colours and members BrikWars calls are here.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    [Serializable]
    public struct Color
    {
        private uint packedValue;

        public Color(byte r, byte g, byte b)
        {
            packedValue = 0xFF000000u | ((uint)r << 16) | ((uint)g << 8) | b;
        }

        public Color(float r, float g, float b)
            : this(ToByte(r), ToByte(g), ToByte(b))
        {
        }

        public Color(Vector3 color)
            : this(color.X, color.Y, color.Z)
        {
        }

        private static Color Named(uint packed)
        {
            Color c = new Color();
            c.packedValue = packed;
            return c;
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255);
        }

        public uint PackedValue
        {
            get { return packedValue; }
            set { packedValue = value; }
        }

        public byte A
        {
            get { return (byte)(packedValue >> 24); }
            set { packedValue = (packedValue & 0x00FFFFFFu) | ((uint)value << 24); }
        }

        public byte R
        {
            get { return (byte)(packedValue >> 16); }
            set { packedValue = (packedValue & 0xFF00FFFFu) | ((uint)value << 16); }
        }

        public byte G
        {
            get { return (byte)(packedValue >> 8); }
            set { packedValue = (packedValue & 0xFFFF00FFu) | ((uint)value << 8); }
        }

        public byte B
        {
            get { return (byte)packedValue; }
            set { packedValue = (packedValue & 0xFFFFFF00u) | value; }
        }

        public Vector3 ToVector3() { return new Vector3(R / 255f, G / 255f, B / 255f); }
        public Vector4 ToVector4() { return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f); }

        public static Color Lerp(Color value1, Color value2, float amount)
        {
            amount = Math.Max(0f, Math.Min(1f, amount));
            Color c = new Color();
            c.R = (byte)(value1.R + (value2.R - value1.R) * amount);
            c.G = (byte)(value1.G + (value2.G - value1.G) * amount);
            c.B = (byte)(value1.B + (value2.B - value1.B) * amount);
            c.A = (byte)(value1.A + (value2.A - value1.A) * amount);
            return c;
        }

        public static bool operator ==(Color a, Color b) { return a.packedValue == b.packedValue; }
        public static bool operator !=(Color a, Color b) { return a.packedValue != b.packedValue; }
        public override bool Equals(object obj) { return obj is Color && ((Color)obj).packedValue == packedValue; }
        public override int GetHashCode() { return packedValue.GetHashCode(); }

        public static Color TransparentWhite { get { return Named(0x00FFFFFF); } }
        public static Color White { get { return Named(0xFFFFFFFF); } }
        public static Color Black { get { return Named(0xFF000000); } }
        public static Color Gray { get { return Named(0xFF808080); } }
        public static Color LightGray { get { return Named(0xFFD3D3D3); } }
        public static Color Red { get { return Named(0xFFFF0000); } }
        public static Color Green { get { return Named(0xFF008000); } }
        public static Color DarkGreen { get { return Named(0xFF006400); } }
        public static Color Blue { get { return Named(0xFF0000FF); } }
        public static Color LightBlue { get { return Named(0xFFADD8E6); } }
        public static Color LightSteelBlue { get { return Named(0xFFB0C4DE); } }
        public static Color LightSalmon { get { return Named(0xFFFFA07A); } }
        public static Color PeachPuff { get { return Named(0xFFFFDAB9); } }
        public static Color Wheat { get { return Named(0xFFF5DEB3); } }
        public static Color Orange { get { return Named(0xFFFFA500); } }
        public static Color Yellow { get { return Named(0xFFFFFF00); } }
        public static Color Pink { get { return Named(0xFFFFC0CB); } }
        public static Color Purple { get { return Named(0xFF800080); } }
        public static Color Brown { get { return Named(0xFFA52A2A); } }
    }
}

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    public struct Rgba32
    {
        public uint PackedValue;

        public Rgba32(float x, float y, float z, float w)
        {
            PackedValue = Pack(x) | (Pack(y) << 8) | (Pack(z) << 16) | (Pack(w) << 24);
        }

        private static uint Pack(float value)
        {
            return (uint)Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255);
        }
    }
}
