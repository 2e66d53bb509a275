// Plain stand-in for the Unity engine: scenes, built by the builders the host registered with Engine.RegisterScene.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        readonly string _name;

        internal Scene(string name) { _name = name; }

        public string name { get { return _name ?? ""; } }
        public bool isLoaded { get { return !string.IsNullOrEmpty(_name) && _name == Engine.ActiveScene; } }

        /// <summary>The scene's root objects (not those kept by DontDestroyOnLoad), in order.</summary>
        public GameObject[] GetRootGameObjects()
        {
            return isLoaded ? Engine.SceneRoots().ToArray() : new GameObject[0];
        }
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene() { return new Scene(Engine.ActiveScene); }

        /// <summary>Replaces the current scene at the end of this frame (at once when called between frames).</summary>
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName, null); }

        /// <summary>Replaces the current scene at the end of a frame; the operation is done after that.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation();
            return Engine.RequestScene(sceneName, op) ? op : null;
        }
    }
}
