using System;

namespace BrikWars
{
    /// <summary>
    /// Ken Perlin's gradient noise in two dimensions; the same Seed gives the same noise
    /// </summary>
    public class PerlinNoise
    {
        /// <summary>
        /// Read only by the constructor, so it must be set before an instance is built; instances
        /// made after a change use the new value.
        /// </summary>
        public static int Seed;

        private const int B = 0x100;
        private const int BM = 0xff;
        private const int N = 0x1000;

        /// <summary>
        /// Both tables repeat their first B + 2 entries after the first B. noise2 reads p[p[bx] +
        /// by] with both indices up to 255, so indices reach 510.
        /// </summary>
        private int[] p = new int[B + B + 2];
        private float[,] g2 = new float[B + B + 2, 2];

        public PerlinNoise()
        {
            Random rnd = new Random(Seed);
            for (int i = 0; i < B; i++)
            {
                p[i] = i;
                // Each component is a multiple of 1/256 in [-1, 1), and the vector is then scaled
                // to unit length.
                float x = (float)(rnd.Next(B + B) - B) / B;
                float y = (float)(rnd.Next(B + B) - B) / B;
                float length = (float)Math.Sqrt(x * x + y * y);
                // A (0, 0) draw cannot be normalised, so it becomes the unit vector (1, 0).
                if (length == 0)
                {
                    x = 1;
                    length = 1;
                }
                g2[i, 0] = x / length;
                g2[i, 1] = y / length;
            }
            // Fisher-Yates shuffle of 0..255, driven by the same seeded generator as the
            // gradients.
            for (int i = B - 1; i > 0; i--)
            {
                int j = rnd.Next(i + 1);
                int k = p[i];
                p[i] = p[j];
                p[j] = k;
            }
            for (int i = 0; i < B + 2; i++)
            {
                p[B + i] = p[i];
                g2[B + i, 0] = g2[i, 0];
                g2[B + i, 1] = g2[i, 1];
            }
        }

        private static float SCurve(float t)
        {
            // 3t² - 2t³ has zero slope at 0 and 1, so cells join without visible creases.
            return t * t * (3 - 2 * t);
        }

        private static float Lerp(float t, float a, float b)
        {
            return a + t * (b - a);
        }

        private float Dot(int index, float rx, float ry)
        {
            return rx * g2[index, 0] + ry * g2[index, 1];
        }

        public float noise2(float[] vec)
        {
            // Adding N keeps t positive for inputs above -4096, so the int cast floors. For
            // example, -0.25 gives t = 4095.75, bx0 = 4095 & 255 = 255, bx1 = 0, and rx0 = 0.75.
            float t = vec[0] + N;
            int bx0 = ((int)t) & BM;
            int bx1 = (bx0 + 1) & BM;
            float rx0 = t - (int)t;
            float rx1 = rx0 - 1;

            t = vec[1] + N;
            int by0 = ((int)t) & BM;
            int by1 = (by0 + 1) & BM;
            float ry0 = t - (int)t;
            float ry1 = ry0 - 1;

            int i = p[bx0];
            int j = p[bx1];

            float sx = SCurve(rx0);
            float sy = SCurve(ry0);

            float a = Lerp(sx, Dot(p[i + by0], rx0, ry0), Dot(p[j + by0], rx1, ry0));
            float b = Lerp(sx, Dot(p[i + by1], rx0, ry1), Dot(p[j + by1], rx1, ry1));
            return Lerp(sy, a, b);
        }
    }
}
