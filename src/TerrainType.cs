/*
 * Declares a two-value enum whose members are ground and water.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrikWars
{
    public enum TerrainType
    {
        ground, water
    }
}
