/*
 * Drives the main screen's components on the Host one after another, printing what each shows. The
 * steps are: the Wi-Fi icon, checked against the given entry point and then against Unreachable;
 * the game-version label; the rate-us dialog's Later button; a login that fails and is retried
 * through the connection-problem dialog; and a clock ticked once a second. Each step builds its
 * objects, lets frames run through Host.Frame or Host.RunUntil, and reads the results.
 */
using System;
using LeopotamGroup.Network;
using MainScreen;
using NGUIExtensions;
using Player;
using UI.Dialogs;
using UnityEngine;
using Universal.Animation;

// The host's part for the main screen: the objects its scene holds, the dialogs' prefabs, clicks, frames, and what the game does with them.
static class MainScreenPart
{
    const string Unreachable = "http://127.0.0.1:1/";

    public static void Run(string entryPoint)
    {
        Console.WriteLine("== Main screen");
        ShopScenes.RegisterDialog("RateUsDialog", "YesButton", "NoButton", "LaterButton");
        ShopScenes.RegisterDialog("ConnectionProblemDialog", "YesButton", "NoButton");

        WifiIcon wifi = NewWifiIcon(entryPoint);
        Console.WriteLine("Wi-Fi icon checking " + wifi.MasterAddress);
        Console.WriteLine("Wi-Fi icon: " + wifi.WifiStatus + ", blinking " + wifi.GetComponent<TweenAlpha>().enabled);
        // The wait ends once the icon leaves Connecting, with 10 as the limit passed to RunUntil.
        Host.RunUntil(() => wifi.WifiStatus != WifiIcon.Status.Connecting, 10f);
        Console.WriteLine("Wi-Fi icon: " + wifi.WifiStatus + ", alpha " + wifi.GetComponent<UISprite>().alpha + ", no-Wi-Fi sign shown " + wifi.NoWifiIcon.gameObject.activeSelf);
        // The address is switched and CheckConnection is called again, so the icon reports a
        // failed check.
        wifi.MasterAddress = Unreachable;
        wifi.CheckConnection();
        Host.RunUntil(() => wifi.WifiStatus != WifiIcon.Status.Connecting, 10f);
        Console.WriteLine("Wi-Fi icon, server unreachable: " + wifi.WifiStatus + ", no-Wi-Fi sign shown " + wifi.NoWifiIcon.gameObject.activeSelf);

        var version = new GameObject("GameVersion");
        version.AddComponent<UILabel>();
        version.AddComponent<GameVersion>();
        Host.Frame();
        Console.WriteLine("game version: " + version.GetComponent<UILabel>().text);

        var rateUs = new RateUsDialog();
        Host.Frame();
        Console.WriteLine("dialog \"" + rateUs.RootGO.name + "\" shown: " + rateUs.Visible + ", under " + rateUs.RootGO.transform.parent.name);
        rateUs.LaterButton.SendMessage("OnClick");
        Console.WriteLine("\"Later\" pressed: dialog shown " + rateUs.Visible + ", rate-us state " + RateUsManager.Instance.State);
        // Unity destroys objects at the end of a frame, so a frame passes before RootGO compares
        // equal to null.
        rateUs.Kill();
        Host.Frame();
        Console.WriteLine("dialog killed: " + (rateUs.RootGO == null));

        LogInAgain(entryPoint);
        TickTheClock();
        Host.Quit();
    }

    static void LogInAgain(string entryPoint)
    {
        NetworkManager network = NetworkManager.Instance;
        // Pointing the entry point at Unreachable before the main menu opens makes its login fail
        // and brings up the connection-problem dialog. The real address is restored before Yes is
        // pressed, so the retry can reach the server.
        network.EntryPointAddress = Unreachable;
        Console.WriteLine("log in with the server unreachable, saved account: " + (Credentials.Instance.IsSavedBefore() ? Credentials.Instance.UserName : "none"));
        ShopScenes.MainMenu();
        Host.RunUntil(() => GameObject.Find("ConnectionProblemDialog") != null, 10f);
        GameObject dialog = GameObject.Find("ConnectionProblemDialog");
        Console.WriteLine("connection-problem dialog shown: " + dialog.activeSelf);

        network.EntryPointAddress = entryPoint;
        dialog.transform.Find("YesButton").SendMessage("OnClick");
        Console.WriteLine("\"Try again\" pressed: dialog shown " + dialog.activeSelf);
        // The wait stops either on a connection or when the dialog is shown again after another
        // failure.
        Host.RunUntil(() => network.IsConnected || dialog.activeSelf, 10f);
        Console.WriteLine("connected: " + network.IsConnected + " as " + Credentials.Instance.UserName);
    }

    static void TickTheClock()
    {
        var clock = new GameObject("Clock");
        ShopScenes.Child(clock, "Arrow1");
        UISprite fill = ShopScenes.Child(clock, "Fill").AddComponent<UISprite>();
        UILabel text = ShopScenes.Child(clock, "Text").AddComponent<UILabel>();
        Clock component = clock.AddComponent<Clock>();
        Console.Write("clock, ticked each second (colour, fill): " + text.text);
        // The clock gets eleven ticks, each after one second of host time. Every tick prints the
        // label, red or white, and the fill to one decimal, such as "0.5".
        for (int i = 0; i < 11; i++)
        {
            Host.Seconds(1f);
            component.Tick();
            Console.Write(" " + text.text + (text.color == Color.red ? " (red" : " (white") + ", " + fill.fillAmount.ToString("0.0") + ")");
        }
        Console.WriteLine();
    }

    static WifiIcon NewWifiIcon(string masterAddress)
    {
        var go = new GameObject("WifiIcon");
        // The icon is built inactive so that MasterAddress and NoWifiIcon are set before its Awake
        // runs. A frame after activation lets it start checking.
        go.SetActive(false);
        go.AddComponent<UISprite>();
        WifiIcon wifi = go.AddComponent<WifiIcon>();
        wifi.NoWifiIcon = ShopScenes.Child(go, "NoWifi").AddComponent<UISprite>();
        wifi.MasterAddress = masterAddress;
        go.SetActive(true);
        Host.Frame();
        return wifi;
    }
}
