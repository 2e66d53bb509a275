/*
 * Owns the background-music AudioSource on its own GameObject and the set of effect sources that
 * AudioClient components register while enabled. Awake publishes the singleton, writes 0.8 for
 * both volumes to PlayerPrefs on first run, and loads them. The volume setters then push each
 * change to the matching sources and save it. The BGM enum selects the background track, and pause
 * and resume act on the music and every registered effect source together.
 */
using System.Collections.Generic;
using UnityEngine;

namespace utils
{
    //声音管理器.
    public class AudioManager : MonoBehaviour
    {
        private const string _keyEffectVolume = "keyEffectVolume";
        private const string _keyMusicVolume = "musicEffectVolume";
        public const float defaultVolume = 0.8f;

        //　存放客户端的音效源.
        private HashSet<AudioSource> _effect_sources; // 音效

        [SerializeField]
        private AudioClip bg_music;//　背景音频文件

        [SerializeField]
        private AudioClip bg_music_shop;//　背景音频文件

        [SerializeField]
        private AudioClip bg_music_game;//　背景音频文件

        private AudioSource _music_source; // 背景音

        private float _effectVolume; // 音效声音
        private float _musicVolume; // 背景音声音

        // Singleton
        public static AudioManager Instance { get; private set; }

        private AudioManager()
        {
            this._effect_sources = new HashSet<AudioSource>();
        }

        void Awake()
        {
            // Instance is valid only after this Awake runs; AudioClient.OnEnable dereferences it,
            // so this object must awake first.
            AudioManager.Instance = this;
            _music_source = GetComponent<AudioSource>();

            // Only the effect key is tested; on first run both keys get defaultVolume, so the
            // reads below find values.
            if (!PlayerPrefs.HasKey(_keyEffectVolume))
            {
                PlayerPrefs.SetFloat(_keyEffectVolume, defaultVolume);
                PlayerPrefs.SetFloat(_keyMusicVolume, defaultVolume);
                PlayerPrefs.Save();
            }

            // Going through the setters applies the loaded values to the music source and saves
            // them again.
            this.EffectVolume = PlayerPrefs.GetFloat(_keyEffectVolume);
            this.MusicVolume = PlayerPrefs.GetFloat(_keyMusicVolume);
        }

        public enum BGM
        {
            Normal,
            Shop,
            Game
        }

        public float EffectVolume
        {
            get
            {
                return _effectVolume;
            }

            set
            {
                _effectVolume = value;

                // Registered sources get the new value at once; sources registered later pick it
                // up in AudioClient.OnEnable.
                foreach(AudioSource audio_source in _effect_sources)
                {
                    audio_source.volume = _effectVolume;
                }

                PlayerPrefs.SetFloat(_keyEffectVolume, _effectVolume);
                PlayerPrefs.Save();
            }
        }

        public float MusicVolume
        {
            get
            {
                return _musicVolume;
            }

            set
            {
                _musicVolume = value;
                _music_source.volume = _musicVolume;

                PlayerPrefs.SetFloat(_keyMusicVolume, _musicVolume);
                PlayerPrefs.Save();
            }
        }

        internal void addAudioSource(AudioSource audio_source)
        {
            // Null and already-present sources are ignored, so a repeated OnEnable registers a
            // source once.
            if(null != audio_source && !_effect_sources.Contains(audio_source))
            {
                _effect_sources.Add(audio_source);
            }
        }

        internal void removeAudioSource(AudioSource audio_source)
        {
            if (null != audio_source && _effect_sources.Contains(audio_source))
            {
                _effect_sources.Remove(audio_source);
            }
        }

        public void playBackGroundMusic(BGM type = BGM.Normal)
        {
            AudioClip clip = null;
            switch(type)
            {
                case BGM.Shop:
                    {
                        clip = bg_music_shop;
                        break;
                    }

                case BGM.Game:
                    {
                        clip = bg_music_game;
                        break;
                    }

                // Normal and any value outside the enum fall back to bg_music.
                default:
                    {
                        clip = bg_music;
                        break;
                    }
            }

            // Asking for the track already playing keeps it running rather than restarting it; a
            // stopped or paused source, or a different clip, is started from the beginning.
            if(!_music_source.isPlaying || _music_source.clip != clip)
            {
                _music_source.clip = clip;
                _music_source.Play();
            }
        }

        public void pauseAll()
        {
            _music_source.Pause();
            foreach (AudioSource audio in _effect_sources)
            {
                audio.Pause();
            }
        }

        public void resumeAll()
        {
            _music_source.UnPause();
            foreach (AudioSource audio in _effect_sources)
            {
                audio.UnPause();
            }
        }

        
    }
}
