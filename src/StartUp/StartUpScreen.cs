/*
 * Loads saved settings and touches the rate-us manager on Awake. On Start it caps the frame rate
 * at 30 and records the launch in PlayerPrefs. On a first launch it turns music off and sound
 * effects on. It then waits four seconds and loads MainMenu asynchronously.
 */
using System.Collections;
using Universal.Analytics;
using Universal.Patterns;
using Universal.Sfx;
using UnityEngine;
using UnityEngine.SceneManagement;
using MainScreen;

namespace StartUp
{
    public class StartUpScreen : MonoBehaviour
    {
        public const string StartUpKey = "StartUp";

        void Awake()
        {
            Settings.LoadSettingsFromPlayerPrefs();

            RateUsManager.Instance.Touch();
        }

        IEnumerator Start()
        {
            Application.targetFrameRate = 30;

            // GetInt returns 0 for a missing key, so only a launch with no stored flag counts as
            // the first.
            var firstStart = PlayerPrefs.GetInt(StartUpKey) == 0;
            PlayerPrefs.SetInt(StartUpKey, 1);

            IntervalTracker.Instance.Touch();

            if (firstStart)
            {
                Settings.IsMusicEnabled = false;
                Settings.IsSfxEnabled = true;
            }


            yield return new WaitForSeconds(4);

            SceneManager.LoadSceneAsync("MainMenu");
        }
    }
}
