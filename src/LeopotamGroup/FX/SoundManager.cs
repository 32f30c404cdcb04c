/*
 * Plays music and sound effects through two AudioSources that OnAwake adds to this object. The
 * music volume is kept in a field and pushed to the music source whenever it is set. The effect
 * volume is read each time an effect starts. Effects never overlap: a new one is dropped while
 * another plays unless it is forced, and both the coin sound and delayed effects always force.
 */
using System.Collections;
using UnityEngine;
using Universal.Patterns;

namespace LeopotamGroup.FX
{
    public sealed class SoundManager : SingletonBehaviour<SoundManager>
    {
        const string CoinsClipPath = "Sfx/coins";

        AudioSource _music;
        AudioSource _fx;
        AudioClip _coinsClip;
        float _musicVolume = 1f;

        public float SoundVolume = 1f;

        public float MusicVolume
        {
            get { return _musicVolume; }
            set
            {
                _musicVolume = value;
                // The source exists only after OnAwake. Before that the value is just stored, and
                // the next PlayMusic applies it.
                if (_music != null)
                {
                    _music.volume = value;
                }
            }
        }

        protected override void OnAwake()
        {
            MarkGlobal();
            _music = gameObject.AddComponent<AudioSource>();
            _fx = gameObject.AddComponent<AudioSource>();
        }

        public void PlayMusic(string path, bool isLooped)
        {
            // Loads the clip from Resources on every call. A path that is not found gives a null
            // clip, and nothing audible plays.
            _music.clip = Resources.Load<AudioClip>(path);
            _music.loop = isLooped;
            _music.volume = _musicVolume;
            _music.Play();
        }

        public void StopMusic()
        {
            _music.Stop();
        }

        public void PlayFX(AudioClip clip, bool forceInterrupt = false)
        {
            // A null clip is ignored. A busy source keeps its current effect unless forceInterrupt
            // is set.
            if (clip == null || (_fx.isPlaying && !forceInterrupt))
            {
                return;
            }
            _fx.clip = clip;
            // SoundVolume is read here, so changing it affects only effects started afterwards.
            _fx.volume = SoundVolume;
            _fx.Play();
        }

        public void PlayFX(string path, bool forceInterrupt = false)
        {
            PlayFX(Resources.Load<AudioClip>(path), forceInterrupt);
        }

        public void LoadShopClips()
        {
            _coinsClip = Resources.Load<AudioClip>(CoinsClipPath);
        }

        public void PlayCoinsSound()
        {
            // Loads the coin clip on first use when LoadShopClips has not been called.
            if (_coinsClip == null)
            {
                LoadShopClips();
            }
            PlayFX(_coinsClip, true);
        }

        public void DelayedPlayedFx(string path, float seconds)
        {
            StartCoroutine(PlayFXAfter(path, seconds));
        }

        /// <summary>
        /// The effect is forced, so a delayed effect replaces whatever is sounding when its wait
        /// ends.
        /// </summary>
        IEnumerator PlayFXAfter(string path, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            PlayFX(path, true);
        }
    }
}
