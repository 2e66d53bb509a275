using System;
using System.IO;

namespace player
{
    /// <summary>
    /// Plays the Unity player for the game: prepares the bundled data, registers the scenes, loads
    /// the first one and runs frames while reading typed commands from standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string save = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--save" && i + 1 < args.Length) save = args[++i];
            }
            if (string.IsNullOrEmpty(save))
            {
                save = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".stick_battle_save");
            }
            GamePlayer.Start(save);
            new Commands(Console.Out).Run(Console.In);
            // As the engine does on quitting: PlayerPrefs are written and the quit hooks run.
            UnityEngine.Application.Quit();
            return 0;
        }
    }
}
