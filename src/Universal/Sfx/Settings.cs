/*
 * Holds the music and sound switches. Each setter saves its switch to PlayerPrefs as 1 or 0 and
 * pushes volumes to SoundManager at once. LoadSettingsFromPlayerPrefs reads them back, treating
 * keys never saved as on, and both read as on until it runs.
 */
using LeopotamGroup.FX;
using UnityEngine;

namespace Universal.Sfx
{
    public static class Settings
    {
        const string MusicKey = "music";
        const string SfxKey = "sfx";

        static bool _isMusicEnabled = true;
        static bool _isSfxEnabled = true;

        public static bool IsMusicEnabled
        {
            get { return _isMusicEnabled; }
            set
            {
                _isMusicEnabled = value;
                PlayerPrefs.SetInt(MusicKey, value ? 1 : 0);
                Refresh();
            }
        }

        public static bool IsSfxEnabled
        {
            get { return _isSfxEnabled; }
            set
            {
                _isSfxEnabled = value;
                PlayerPrefs.SetInt(SfxKey, value ? 1 : 0);
                Refresh();
            }
        }

        public static void LoadSettingsFromPlayerPrefs()
        {
            // Any stored value other than 1 counts as off.
            _isMusicEnabled = PlayerPrefs.GetInt(MusicKey, 1) == 1;
            _isSfxEnabled = PlayerPrefs.GetInt(SfxKey, 1) == 1;
            Refresh();
        }

        public static void Refresh()
        {
            SoundManager.Instance.MusicVolume = _isMusicEnabled ? 1f : 0f;
            SoundManager.Instance.SoundVolume = _isSfxEnabled ? 1f : 0f;
        }
    }
}
