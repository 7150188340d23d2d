namespace BrikWars
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (BrikWars game = new BrikWars())
            {
                game.Run();
            }
        }
    }
}
