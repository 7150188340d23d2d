using System;
using Microsoft.Xna.Framework.Graphics;

namespace BrikWars
{
    public static class ColorParser
    {
        /// <summary>
        /// The colour of a name in the minifig editor's colour menu
        /// </summary>
        public static Color Parse(string name)
        {
            // Names must match exactly, including case. Any other name, including null, throws
            // ArgumentException.
            switch (name)
            {
                case "Black": return Color.Black;
                case "White": return Color.White;
                case "Gray": return Color.Gray;
                case "Red": return Color.Red;
                case "Green": return Color.Green;
                case "Blue": return Color.Blue;
                case "Orange": return Color.Orange;
                case "Yellow": return Color.Yellow;
                case "Pink": return Color.Pink;
                case "Purple": return Color.Purple;
                case "Brown": return Color.Brown;
                default: throw new ArgumentException("Unknown colour: " + name);
            }
        }
    }
}
