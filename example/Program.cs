/*
 * Main runs each part of the example in order. It first clears the data directory, then covers the
 * saved account and the rate-us reminder, neither of which uses a server. Next it starts a server
 * created with port 0 and read back through Port, unless the first argument gives an entry point.
 * With that server it covers start-up, login and statistics, the main screen, the two matches, the
 * shop, the online match and the tutorial. Each Host.Quit is followed by steps that read what the
 * earlier launch stored, as a next start of the game would.
 */
using System;
using System.IO;
using LeopotamGroup.Network;
using MainScreen;
using Player;
using StartUp;
using UnityEngine;
using UnityEngine.SceneManagement;
using Universal.Sfx;

// The host's part: builds what Unity's scenes would hold, runs frames and prints what the game does.
static class Program
{
    static void Main(string[] args)
    {
        // Deleting the directory makes every run begin as a device's first start.
        Host.DataPath = Path.Combine(Path.GetTempPath(), "treasure-hunt-example");
        if (Directory.Exists(Host.DataPath))
            Directory.Delete(Host.DataPath, true);

        AccountOnTheDevice();
        RateUsReminder();

        GameServer.Server server = null;
        string entryPoint = args.Length > 0 ? args[0] : null;
        if (entryPoint == null)
        {
            server = new GameServer.Server(0);
            server.Start();
            entryPoint = "http://127.0.0.1:" + server.Port + "/";
        }
        // One millisecond of sleep per frame is used while the parts run; OnlinePart changes this
        // for its waits.
        Host.SleepPerFrameMs = 1;
        StartUpToMainMenu(entryPoint);
        LogIn(entryPoint);
        MainScreenPart.Run(entryPoint);
        MatchPart.Run(entryPoint);
        ShopPart.Run(entryPoint);
        OnlinePart.Run(entryPoint);
        TutorialPart.Run();
        if (server != null)
            server.Stop();
    }

    static void LogIn(string entryPoint)
    {
        Console.WriteLine("== Statistics, a wrong password");
        NetworkManager network = NetworkManager.Instance;
        network.EntryPointAddress = entryPoint;
        network.OnNetworkDisconnectedEvent += reason => Console.WriteLine("disconnected: " + reason);

        string socketAddress = null;
        // The entry point answers with the socket address, which is used again for the
        // wrong-password Connect below.
        network.RequestEntryPoint(entryPoint, (err, url) => socketAddress = url);
        Host.RunUntil(() => socketAddress != null);
        Console.WriteLine("entry point: " + socketAddress);

        bool answered = false;
        // The callback prints any error from ReConnect, and the flag ends the wait.
        network.ReConnect((err, data) => { Console.WriteLine("connected: " + network.IsConnected + (err == null ? "" : " " + err)); answered = true; });
        Host.RunUntil(() => answered);

        answered = false;
        network.GetStatistics(Player.Credentials.Instance.DisplayName, (name, statistics) =>
        {
            Console.WriteLine("statistics of " + name + ": wins " + statistics.NoWins + ", loses " + statistics.NoLoses + ", retreats " + statistics.NoRetreats + ", pieces " + statistics.NoPieces);
            answered = true;
        });
        Host.RunUntil(() => answered);

        // The frame after Disconnect lets the disconnect complete before Connect is called with
        // the wrong password.
        network.Disconnect();
        Host.Frame();

        answered = false;
        network.Connect(socketAddress, Player.Credentials.Instance.UserName, "wrong password", (err, data) => { Console.WriteLine("with a wrong password: " + err); answered = true; });
        Host.RunUntil(() => answered);
        Host.Quit();
    }

    // The start-up screen opens the MainMenu scene, which logs in, fetches the profile and offers the competition.
    static void StartUpToMainMenu(string entryPoint)
    {
        Console.WriteLine("== Start-up, the main menu");
        SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine("scene loaded: " + scene.name + " at " + Time.time.ToString("0.0") + " s");
        new GameObject("StartUpScreen").AddComponent<StartUpScreen>();
        Console.WriteLine("settings read: music " + Settings.IsMusicEnabled + ", sfx " + Settings.IsSfxEnabled);
        // The wait, with no limit given, ends once StartUpScreen has loaded the MainMenu scene.
        Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu");
        Console.WriteLine("\"" + StartUpScreen.StartUpKey + "\" key: " + PlayerPrefs.GetInt(StartUpScreen.StartUpKey));
        Console.WriteLine("settings now: music " + Settings.IsMusicEnabled + ", sfx " + Settings.IsSfxEnabled);

        // The shop prefabs are registered before StartOnMainMenu, which shows dialogs built from
        // them.
        ShopScenes.RegisterPrefabs();
        ShopScenes.StartOnMainMenu(entryPoint);
        PlayerProfile profile = PlayerProfile.Current;
        Console.WriteLine("main menu logged in as " + Credentials.Instance.UserName + ", connected " + NetworkManager.Instance.IsConnected);
        Console.WriteLine("profile: " + profile.Nickname + ", coins " + profile.Coins + ", characters [" + string.Join(",", profile.Units) + "], competition " + profile.CompetitionNumber);
        Console.Write("competition:\n" + Data.CompetitionData.Current);
        Console.WriteLine("grab-ticket dialog shown: " + (GameObject.Find("GrabTicketDialog") != null));
        ShopScenes.Click("GrabTicketDialog/YesButton");
        // Either dialog ends the wait; only the success dialog's presence is printed.
        Host.RunUntil(() => GameObject.Find("SuccessDialog2") != null || GameObject.Find("ErrorDialog2") != null, 10f);
        Console.WriteLine("\"Grab a ticket\" pressed: success dialog shown " + (GameObject.Find("SuccessDialog2") != null));
        Host.Quit();

        // A second start after Quit shows the competition number left by the ticket and whether
        // the dialog still appears.
        ShopScenes.StartOnMainMenu(entryPoint);
        Console.WriteLine("next start: competition " + PlayerProfile.Current.CompetitionNumber + ", grab-ticket dialog shown " + (GameObject.Find("GrabTicketDialog") != null));
        Host.Quit();
    }

    static void AccountOnTheDevice()
    {
        Console.WriteLine("== Account on the device");
        Console.WriteLine("first start, saved before: " + Credentials.Instance.IsSavedBefore());
        // The credentials are set, then Quit; the next read shows what was saved.
        Credentials.Instance.Set("player-1", "secret", "Digger");
        Host.Quit();
        Console.WriteLine("second start: " + Credentials.Instance.UserName + " / " + Credentials.Instance.DisplayName + ", saved before: " + Credentials.Instance.IsSavedBefore());
        // Clear is called with false, after which IsSavedBefore and Fresh are printed.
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
        // Yesterday's UTC day in yyyyMMdd form is eight digits, which int.Parse turns into a value
        // that fits an int.
        PlayerPrefs.SetInt("dKey", int.Parse(DateTime.UtcNow.AddDays(-1).ToString("yyyyMMdd")));
        PlayerPrefs.Save();
        Host.Quit();
        Console.WriteLine("fourth day, ask: " + RateUsManager.Instance.Check());
        // Never is followed by Quit, so the next Check reads the stored state.
        RateUsManager.Instance.Never();
        Host.Quit();
        Console.WriteLine("after \"never\": state " + RateUsManager.Instance.State + ", ask: " + RateUsManager.Instance.Check());
        Host.Quit();
    }
}
