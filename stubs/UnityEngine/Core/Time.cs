// Plain stand-in for the Unity engine: Time, simulated: the host advances it by Engine.FrameStep each frame.
namespace UnityEngine
{
    public static class Time
    {
        internal static double _time, _unscaledTime;
        internal static float _deltaTime, _unscaledDeltaTime;
        internal static bool _inFixedStep;
        static float _timeScale = 1f;

        public static float realtimeSinceStartup { get { return (float)_unscaledTime; } }
        /// <summary>Scaled seconds of this frame (the fixed step inside FixedUpdate).</summary>
        public static float deltaTime { get { return _inFixedStep ? fixedDeltaTime : _deltaTime; } }
        public static float unscaledDeltaTime { get { return _unscaledDeltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float timeScale
        {
            get { return _timeScale; }
            set { _timeScale = value < 0f ? 0f : value; }
        }

        internal static void Reset()
        {
            _time = _unscaledTime = 0;
            _deltaTime = _unscaledDeltaTime = 0f;
            _inFixedStep = false;
            _timeScale = 1f;
            fixedDeltaTime = 0.02f;
        }
    }
}
