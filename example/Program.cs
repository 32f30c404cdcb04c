using System;
using System.IO;
using MainScreen;
using Player;
using StartUp;
using UnityEngine;
using UnityEngine.SceneManagement;
using Universal.Sfx;

// The host's part: builds what Unity's scenes would hold, runs frames and prints what the game does.
static class Program
{
    static void Main()
    {
        Host.DataPath = Path.Combine(Path.GetTempPath(), "treasure-hunt-example");
        if (Directory.Exists(Host.DataPath))
            Directory.Delete(Host.DataPath, true);

        StartUpToMainMenu();
        AccountOnTheDevice();
        RateUsReminder();
    }

    static void StartUpToMainMenu()
    {
        Console.WriteLine("== Start-up");
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("scene loaded: " + scene.name + " at " + Time.time.ToString("0.0") + " s");
        new GameObject("StartUpScreen").AddComponent<StartUpScreen>();
        Console.WriteLine("settings read: music " + Settings.IsMusicEnabled + ", sfx " + Settings.IsSfxEnabled);
        Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu");
        Console.WriteLine("\"" + StartUpScreen.StartUpKey + "\" key: " + PlayerPrefs.GetInt(StartUpScreen.StartUpKey));
        Console.WriteLine("settings now: music " + Settings.IsMusicEnabled + ", sfx " + Settings.IsSfxEnabled);
        Host.Quit();
    }

    static void AccountOnTheDevice()
    {
        Console.WriteLine("== Account on the device");
        Console.WriteLine("first start, saved before: " + Credentials.Instance.IsSavedBefore());
        Credentials.Instance.Set("player-1", "secret", "Digger");
        Host.Quit();
        Console.WriteLine("second start: " + Credentials.Instance.UserName + " / " + Credentials.Instance.DisplayName + ", saved before: " + Credentials.Instance.IsSavedBefore());
        Credentials.Instance.Clear(false);
        Console.WriteLine("after Clear: saved before " + Credentials.Instance.IsSavedBefore() + ", fresh " + Credentials.Instance.Fresh);
        Host.Quit();
    }

    static void RateUsReminder()
    {
        Console.WriteLine("== Rate us");
        Console.WriteLine("first day, ask: " + RateUsManager.Instance.Check());
        Host.Quit();
        // The device as three launches on earlier days left it.
        PlayerPrefs.SetInt("pdKey", 3);
        PlayerPrefs.SetInt("dKey", int.Parse(DateTime.UtcNow.AddDays(-1).ToString("yyyyMMdd")));
        PlayerPrefs.Save();
        Host.Quit();
        Console.WriteLine("fourth day, ask: " + RateUsManager.Instance.Check());
        RateUsManager.Instance.Never();
        Host.Quit();
        Console.WriteLine("after \"never\": state " + RateUsManager.Instance.State + ", ask: " + RateUsManager.Instance.Check());
        Host.Quit();
    }
}
