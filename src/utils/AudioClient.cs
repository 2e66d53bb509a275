/*
 * Plays sound effects loaded from Resources through the attached AudioSource, and keeps that
 * source registered with the AudioManager singleton while enabled so effect volume, pause and
 * resume reach it.
 */
using UnityEngine;

namespace utils
{
    //游戏音频客户端
    [RequireComponent(typeof(AudioSource))]
    public class AudioClient : MonoBehaviour
    {

        private AudioSource _audioSource;

        // Use this for initialization
        void Awake()
        {
            _audioSource = GetComponent<AudioSource>();
        }

        void OnEnable()
        {
            // AudioManager.Instance must already be set by its Awake; the volume is copied here
            // because later changes reach only registered sources.
            _audioSource.volume = AudioManager.Instance.EffectVolume;
            AudioManager.Instance.addAudioSource(_audioSource);
        }

        void OnDisable()
        {
            AudioManager.Instance.removeAudioSource(_audioSource);
        }

        public void playEffect(string name)
        {
            AudioClip clip = Resources.Load<AudioClip>(name);

            // A name not found under a Resources folder loads null and is ignored, leaving the
            // previous clip assigned.
            if (clip != null)
            {
                _audioSource.clip = clip;
                _audioSource.Play();
            }
        }
    }
}
