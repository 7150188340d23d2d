/*
 * Declares two enums that each name three positions, one set horizontal and one set vertical.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrikWars
{
    public enum MenuLocationX
    {
        Left, Middle, Right
    }
    public enum MenuLocationY
    {
        Top, Middle, Bottom
    }
}
