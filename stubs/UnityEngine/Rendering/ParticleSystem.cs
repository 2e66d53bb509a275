// Plain stand-in for Unity's ParticleSystem: no particles, only playing for `duration` seconds of game time.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public float duration = 1f;
        public bool playOnAwake = true;

        [System.NonSerialized] float _left = -1f;

        public bool isPlaying { get { return _left >= 0f; } }

        public void Play()
        {
            if (!isPlaying) _left = duration;
        }

        public void Stop() { _left = -1f; }

        void OnEnable()
        {
            if (playOnAwake) Play();
        }

        void OnDisable() { Stop(); }

        void Update()
        {
            if (!isPlaying) return;
            _left -= Time.deltaTime;
            if (_left <= 0f) _left = -1f;
        }
    }
}
