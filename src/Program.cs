using System;
using System.IO;

namespace Aphelion
{
    /// <summary>
    /// Starts the game.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Code that reads Content.RootDirectory as a path (CraftingMenu lists Content/Crafting)
            // then finds it whatever the working directory was.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            using (AphelionGame game = new AphelionGame())
            {
                game.Run();
            }
        }
    }
}
