namespace BrikWars
{
    /// <summary>
    /// Fixed-size grid of floats indexed [i, j]. Indices outside the size given at construction
    /// throw.
    /// </summary>
    public class Dynamic2DArray
    {
        private float[,] values;

        public Dynamic2DArray(int width, int height)
        {
            values = new float[width, height];
        }

        public void Set(int i, int j, float value)
        {
            values[i, j] = value;
        }

        public float Get(int i, int j)
        {
            return values[i, j];
        }
    }
}
