using System;
using System.IO;
using System.Reflection;
using player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// Base of the tests: each starts the game through the player's own setup on a fresh save folder.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string SaveDir;

        protected GameTest()
        {
            SaveDir = Path.Combine(Path.GetTempPath(), "game_test_" + Guid.NewGuid().ToString("N"));
            ResetGameSingletons();
        }

        /// <summary>
        /// A new process would start without the game's data singletons; the tests share one.
        /// </summary>
        protected static void ResetGameSingletons()
        {
            stick.dao.Server.destroyInstance();
            typeof(stick.dao.XMLConfigure).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// The save folder holds the shipped data as the loading screen copies it, without a scene.
        /// </summary>
        protected void UseShippedData()
        {
            string streaming = GamePlayer.PrepareStreamingAssets(Path.Combine(AppContext.BaseDirectory, "StreamingAssets"));
            Engine.Reset();
            Directory.CreateDirectory(SaveDir);
            foreach (string name in new[] { "stickwar.db", "stickwar_user.db", "game_level_configure.xml" })
            {
                File.Copy(Path.Combine(streaming, name), Path.Combine(SaveDir, name));
            }
            Engine.SetDataPaths(streaming, SaveDir);
        }

        /// <summary>
        /// Starts the player and runs frames until the main menu is up.
        /// </summary>
        protected void StartToMainMenu()
        {
            GamePlayer.Start(SaveDir);
            RunUntilScene("MainScene");
            Engine.Run(0.5f);
        }

        protected void RunUntilScene(string name, float maxSeconds = 10f)
        {
            for (float t = 0; t < maxSeconds && SceneManager.GetActiveScene().name != name; t += Engine.FrameStep)
            {
                Engine.Frame();
            }
            Assert.Equal(name, SceneManager.GetActiveScene().name);
        }

        protected static GameObject Find(string path)
        {
            GameObject go = Commands.Find(path);
            Assert.True(go != null, "no object at " + path);
            return go;
        }

        protected static void Click(string path)
        {
            Assert.True(UIInput.Click(Find(path)), path + " is not clickable");
            Engine.Frame();
        }

        protected static string TextAt(string path)
        {
            return Find(path).GetComponent<Text>().text;
        }

        public void Dispose()
        {
            Engine.Reset();
            ResetGameSingletons();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            try { Directory.Delete(SaveDir, true); } catch (IOException) { }
        }
    }
}
