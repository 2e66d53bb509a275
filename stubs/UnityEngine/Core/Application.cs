// Plain stand-in for the Unity engine: Application, the data folders the host sets and the quit request.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        internal static string _streamingAssets = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        internal static string _persistent = Path.Combine(Path.GetTempPath(), "unity_standin_persistent");

        /// <summary>Raised once when the application quits.</summary>
        public static event Action quitting;

        /// <summary>A writable folder kept between runs (created when first asked for).</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(_persistent); return _persistent; }
        }

        public static string streamingAssetsPath { get { return _streamingAssets; } }

        public static void Quit()
        {
            if (Engine.QuitRequested) return;
            Engine.QuitRequested = true;
            PlayerPrefs.Save();
            Action handlers = quitting;
            if (handlers != null) handlers();
        }

        internal static void ClearQuitting() { quitting = null; }
    }
}
