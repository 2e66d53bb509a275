// Plain stand-in for the Android side: AndroidJavaClass/AndroidJavaObject and the phone's host activity and ad SDK (AndroidHost).
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        readonly string className;

        /// <summary>
        /// The arguments are ignored and no Java object is made; the class name only decides what
        /// AndroidHost.Call answers, unlike Unity, which constructs a Java instance with these
        /// arguments.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }

        public void Call(string methodName, params object[] args) { AndroidHost.Call(className, methodName, args); }

        public T Call<T>(string methodName, params object[] args)
        {
            object r = AndroidHost.Call(className, methodName, args);
            return r is T ? (T)r : default(T);
        }

        public T GetStatic<T>(string fieldName)
        {
            if (className == AndroidHost.PlayerClass && fieldName == "currentActivity" && typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(AndroidHost.ActivityClass);
            }
            // An unknown static field is logged and gives default(T) in this stub, unlike Unity,
            // which throws an AndroidJavaException.
            Debug.LogError("AndroidJavaObject: no static field " + className + "." + fieldName);
            return default(T);
        }

        /// <summary>
        /// Disposing does nothing in this stub; in Unity it releases the Java reference the object
        /// holds.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    /// The host app behind UnityPlayer.currentActivity. Its settings come from the environment
    /// (HOST_HAS_YSZC, HOST_GAME_VERSION, HOST_ADVER_STRATEGY) and are read again on Engine.OnReset;
    /// VideoAnswer (what a rewarded video reports) is only changed by a test's own code.
    public static class AndroidHost
    {
        internal const string PlayerClass = "com.unity3d.player.UnityPlayer";
        internal const string ActivityClass = "com.unity3d.player.UnityPlayerActivity";

        public static bool HasYszc;
        public static string GameVersion;
        public static int AdverStrategy;
        public static string VideoAnswer;

        static AndroidHost()
        {
            ReadSettings();
            Engine.OnReset += ReadSettings;
        }

        static void ReadSettings()
        {
            string yszc = Environment.GetEnvironmentVariable("HOST_HAS_YSZC");
            string version = Environment.GetEnvironmentVariable("HOST_GAME_VERSION");
            string strategy = Environment.GetEnvironmentVariable("HOST_ADVER_STRATEGY");
            bool b;
            int i;
            HasYszc = string.IsNullOrEmpty(yszc) ? true : bool.TryParse(yszc, out b) ? b : yszc != "0";
            GameVersion = string.IsNullOrEmpty(version) ? "1.0" : version;
            AdverStrategy = int.TryParse(strategy, out i) ? i : 1;
            VideoAnswer = "notCompleted";
        }

        /// The phone's callback path into the game: UnitySendMessage(object name, method, argument).
        public static void UnitySendMessage(string obj, string method, string arg)
        {
            GameObject go = GameObject.Find(obj);
            if (go == null)
            {
                Print("UnitySendMessage: no object " + obj);
                return;
            }
            go.SendMessage(method, arg);
        }

        static void Print(string line) { Console.WriteLine("[host] " + line); }

        static string Arg(object[] args, int i) { return args != null && args.Length > i && args[i] != null ? args[i].ToString() : ""; }

        internal static object Call(string className, string method, object[] args)
        {
            if (className != ActivityClass)
            {
                // A method the host does not know is logged and gives null here, as at the end of
                // this method too, whereas Unity throws an AndroidJavaException.
                Debug.LogError("AndroidJavaObject: no method " + className + "." + method);
                return null;
            }
            switch (method)
            {
                case "more": Print("more"); return null;
                case "yszc": Print("privacy page"); return null;
                case "hasYszc": Print("hasYszc: " + HasYszc); return HasYszc;
                case "getGameVersion": Print("game version: " + GameVersion); return GameVersion;
                case "getAdverStrategy": Print("adver strategy: " + AdverStrategy); return AdverStrategy;
                case "toastShow": Print("toast: " + Arg(args, 0)); return null;
                case "exitGame": Print("exit"); Application.Quit(); return null;
                case "loadShiPing": Print("interstitial loaded"); return null;
                case "showInsertAd": Print("interstitial shown"); return null;
                case "showVideoAd":
                    Print("rewarded video " + Arg(args, 0));
                    UnitySendMessage("NativeBridge", "onVideoAdResult", VideoAnswer + "|" + Arg(args, 0));
                    return null;
            }
            Debug.LogError("AndroidJavaObject: no method " + method + " on the host activity");
            return null;
        }
    }
}
