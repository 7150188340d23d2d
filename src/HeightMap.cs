/*
 * Stores a square grid of terrain heights and answers height queries at any world position on the
 * map. One constructor fills the grid with zeros. The other fills it with seeded Perlin noise.
 * SetHeight overwrites single samples afterwards. Grid2World and GetHeight convert between grid
 * indices and world units with the one XScale factor, which serves both horizontal axes. Between
 * samples, heights are interpolated across the two triangles of each cell.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrikWars
{
    public class HeightMap
    {
        /// <summary>
        /// Number of samples per side; valid indices run from 0 to GridSize - 1.
        /// </summary>
        public int GridSize;
        public Dynamic2DArray Height;
        public float ZScale;
        /// <summary>
        /// World distance between neighbouring samples, used for both world X and world Z.
        /// </summary>
        public float XScale;
        private Random rnd = new Random();
        /// <summary>
        /// Only set by the seeded constructor; the zero-filled constructor leaves it at 0.
        /// </summary>
        public int Seed;
        public HeightMap(float zScale, float noiseScale, int gridSize, float xScale)
        {
            GridSize = gridSize;
            ZScale = zScale;
            XScale = xScale;
            Height = new Dynamic2DArray(gridSize, gridSize);
            for (int i = 0; i < gridSize; i++)
            {
                for (int j = 0; j < gridSize; j++)
                {
                    Height.Set(i, j, 0);
                }
            }
        }
        public HeightMap(float zScale, float noiseScale, int gridSize, float xScale, int seed)
        {
            GridSize = gridSize;
            ZScale = zScale;
            XScale = xScale;
            Seed = seed;

            // The static seed is assigned before the noise instance is created; keep that order
            // when editing this constructor.
            PerlinNoise.Seed = seed;
            PerlinNoise noise = new PerlinNoise();
            Height = new Dynamic2DArray(gridSize, gridSize);
            for (int i = 0; i < gridSize; i++)
            {
                for (int j = 0; j < gridSize; j++)
                {
                    // Noise inputs span 0 up to just under noiseScale across the grid. For
                    // example, gridSize 64 and noiseScale 2 give i = 32 an input of 1.0.
                    float[] point = new float[] { i * noiseScale / gridSize, j * noiseScale / gridSize };
                    Height.Set(i, j, zScale * noise.noise2(point));
                }
            }
        }
        public void SetHeight(int i, int j, float value)
        {
            Height.Set(i, j, value);
        }
        /// <summary>
        /// Fractional grid coordinates are allowed; with XScale 10, grid (2.5, 3) maps to world X
        /// 25 and Z 30, and Y is interpolated from there.
        /// </summary>
        public Vector3 Grid2World(float x, float y)
        {
            Vector3 result = new Vector3(x * XScale, GetHeight(x * XScale, y * XScale), y * XScale);
            return result;
        }
        /// <summary>
        /// Takes world X and world Z (passed as y), not grid indices; positions off the map give
        /// height 0.
        /// </summary>
        public float GetHeight(float x, float y)
        {
            float result = 0;
            if (!OnMap(new Vector3(x, 0, y)))
                return result;
            float xTerrain = (x) / XScale;
            float yTerrain = (y) / XScale;
            float xPercent = xTerrain - (float)Math.Floor(xTerrain);
            float yPercent = yTerrain - (float)Math.Floor(yTerrain);
            // Exact sample points skip interpolation; Pack relies on this to read back raw heights
            // through Grid2World.
            if (xPercent == 0 && yPercent == 0)
            {
                result = Height.Get((int)xTerrain, (int)yTerrain);
            }
            else
            {
                float pt00 = Height.Get((int)Math.Floor(xTerrain), (int)Math.Floor(yTerrain));
                float pt11 = Height.Get((int)Math.Ceiling(xTerrain), (int)Math.Ceiling(yTerrain));
                // The cell is split along the diagonal from (floor, floor) to (ceil, ceil).
                // Example: pt00 = 0, pt10 = 4, pt11 = 8, xPercent 0.75, yPercent 0.25 gives 0 +
                // 0.75*4 + 0.25*4 = 4.
                if (xPercent > yPercent)
                {
                    float pt10 = Height.Get((int)Math.Ceiling(xTerrain), (int)Math.Floor(yTerrain));
                    float m1 = pt10 - pt00;
                    float m2 = pt11 - pt10;
                    result = pt00 + xPercent * m1 + yPercent * m2;
                }
                else
                {
                    // Also handles an integer x with a fractional y: the x floor and ceiling
                    // match, so m1 is 0 and the height is linear along y alone.
                    float pt01 = Height.Get((int)Math.Floor(xTerrain), (int)Math.Ceiling(yTerrain));
                    float m1 = pt11 - pt01;
                    float m2 = pt01 - pt00;
                    result = pt00 + xPercent * m1 + yPercent * m2;
                }
            }
            return result;
        }
        public bool OnMap(Vector3 pos)
        {
            float X = pos.X / XScale;
            float Y = pos.Z / XScale;
            return OnMap(X, Y);
        }
        public bool OnMap(float X, float Y)
        {
            // The upper bound is inclusive, so X equal to GridSize - 1 is on the map and
            // Math.Ceiling never indexes past the last sample.
            if (X > GridSize - 1 || Y > GridSize - 1 || X < 0 || Y < 0)
            {
                return false;
            }
            return true;
        }
    }
}
