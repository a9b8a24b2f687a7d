namespace Aphelion
{
    /// <summary>
    /// Starts the game.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (AphelionGame game = new AphelionGame())
            {
                game.Run();
            }
        }
    }
}
