// Plain stand-in for Unity's AudioSource: silent; tracks playing and paused over unscaled time.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        [System.NonSerialized] bool _playing;
        [System.NonSerialized] bool _paused;
        [System.NonSerialized] float _time;

        /// True while a clip plays and is not paused; a clip ends after its length.
        public bool isPlaying { get { return _playing && !_paused; } }

        public void Play()
        {
            _playing = clip != null;
            _paused = false;
            _time = 0f;
        }

        public void Pause() { _paused = true; }
        public void UnPause() { _paused = false; }

        void Update()
        {
            if (!isPlaying) return;
            _time += Time.unscaledDeltaTime;
            if (clip == null || _time >= clip.length) _playing = false;
        }
    }
}
