using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace player
{
    /// <summary>
    /// What the Unity player does before the first frame: the bundled data, the data folders, the
    /// scenes and prefabs, and the first scene.
    /// </summary>
    public static class GamePlayer
    {
        public const string FirstScene = "Loading";

        /// <summary>
        /// Starts the game on a save folder; the first scene is loaded and its first frame run.
        /// </summary>
        public static void Start(string saveDir)
        {
            string streaming = PrepareStreamingAssets(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"));
            Directory.CreateDirectory(saveDir);
            stick.dao.Server.destroyInstance();
            Engine.Reset();
            Engine.SetDataPaths(streaming, Path.GetFullPath(saveDir));
            Scenes.RegisterAll();
            Engine.LoadScene(FirstScene);
            Engine.Frame();
        }

        /// <summary>
        /// Turns the bundled .sql files into the databases (with the sqlite3 command) and writes the
        /// arrow table with the game's own generator, where they are missing or older.
        /// </summary>
        public static string PrepareStreamingAssets(string dir)
        {
            foreach (string name in new[] { "stickwar", "stickwar_user" })
            {
                string sql = Path.Combine(dir, name + ".sql");
                string db = Path.Combine(dir, name + ".db");
                if (File.Exists(db) && File.GetLastWriteTimeUtc(db) >= File.GetLastWriteTimeUtc(sql)) continue;
                File.Delete(db);
                ProcessStartInfo info = new ProcessStartInfo("sqlite3", "\"" + db + "\" \".read '" + sql + "'\"");
                info.UseShellExecute = false;
                info.RedirectStandardError = true;
                using (Process p = Process.Start(info))
                {
                    string error = p.StandardError.ReadToEnd();
                    p.WaitForExit();
                    if (p.ExitCode != 0) throw new InvalidOperationException("sqlite3 failed on " + sql + ": " + error);
                }
            }
            string table = Path.Combine(dir, "parabola_predict.bin");
            if (!File.Exists(table)) stick.dao.ParabolaTable.write(table);
            return dir;
        }
    }
}
