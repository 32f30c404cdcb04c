/*
 * Runs the main screen's networking code against a GameServer.Server that each test's constructor
 * starts on a free local port and Dispose stops, with NetworkManager pointed at that server. The
 * Wi-Fi icon, login, account creation and the connection-problem dialog's retry are checked by
 * polling with Host.RunUntil, because the replies come over real sockets. Host.Quit between two
 * starts shows what outlasts a restart. The last tests drive small main-screen and battle-scene
 * components for a frame or a few seconds.
 */
using BattleScene;
using Data;
using LeopotamGroup.Network;
using MainScreen;
using System.Net;
using System.Net.Sockets;
using Player;
using UI.MainScreen;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MainScreenTests : TestHost
{
    /// <summary>
    /// Nothing normally listens on port 1 of the loopback address, so connections to it are refused
    /// and checks against it fail rather than wait.
    /// </summary>
    const string Unreachable = "http://127.0.0.1:1/";
    /// <summary>
    /// Port 0 lets the system pick a free port; the constructor reads the actual port after Start.
    /// </summary>
    readonly GameServer.Server _server = new GameServer.Server(0);
    readonly string _entryPoint;

    public MainScreenTests()
    {
        _server.Start();
        _entryPoint = "http://127.0.0.1:" + _server.Port + "/";
        NetworkManager.Instance.EntryPointAddress = _entryPoint;
        // Registered for every test here, because a failed or retried connection shows this
        // dialog.
        ShopScenes.RegisterDialog("ConnectionProblemDialog", "YesButton", "NoButton");
    }

    public override void Dispose()
    {
        base.Dispose();
        _server.Stop();
    }

    static WifiIcon NewWifiIcon(string masterAddress)
    {
        // The object stays inactive while its components and fields are set, so that the icon's
        // start-up code, which in Unity runs on activation, finds NoWifiIcon and MasterAddress
        // already set.
        var go = new GameObject("WifiIcon");
        go.SetActive(false);
        go.AddComponent<UISprite>();
        WifiIcon wifi = go.AddComponent<WifiIcon>();
        wifi.NoWifiIcon = ShopScenes.Child(go, "NoWifi").AddComponent<UISprite>();
        wifi.MasterAddress = masterAddress;
        go.SetActive(true);
        return wifi;
    }

    [Fact]
    public void WifiIconBlinksWhileCheckingThenShowsWhetherTheServerAnswers()
    {
        // This listener accepts connections but never answers, so a check against it stays in
        // Connecting.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            WifiIcon wifi = NewWifiIcon("http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port + "/");
            UISprite sprite = wifi.GetComponent<UISprite>();
            Host.Frame();
            // While a check is pending, the sprite's alpha changes from frame to frame, which is
            // the blinking.
            Assert.Equal(WifiIcon.Status.Connecting, wifi.WifiStatus);
            float alpha = sprite.alpha;
            Host.Frame();
            Assert.NotEqual(alpha, sprite.alpha);

            wifi.MasterAddress = _entryPoint;
            wifi.CheckConnection();
            // Against the real server the check ends in WifiFound: the no-Wi-Fi mark is hidden,
            // blinking stops and alpha rests at 0.7.
            Assert.True(Host.RunUntil(() => wifi.WifiStatus != WifiIcon.Status.Connecting, 10f));
            Assert.Equal(WifiIcon.Status.WifiFound, wifi.WifiStatus);
            Assert.False(wifi.NoWifiIcon.gameObject.activeSelf);
            Assert.False(wifi.GetComponent<TweenAlpha>().enabled);
            Assert.Equal(0.7f, sprite.alpha);

            wifi.MasterAddress = Unreachable;
            wifi.CheckConnection();
            // A new check starts blinking at once. Against the refused port it ends in NoWifi,
            // shows the mark, and rests at 0.7 too.
            Assert.True(wifi.GetComponent<TweenAlpha>().enabled);
            Assert.True(Host.RunUntil(() => wifi.WifiStatus != WifiIcon.Status.Connecting, 10f));
            Assert.Equal(WifiIcon.Status.NoWifi, wifi.WifiStatus);
            Assert.True(wifi.NoWifiIcon.gameObject.activeSelf);
            Assert.Equal(0.7f, sprite.alpha);
        }
        finally
        {
            // The listener is stopped even when an assertion fails, so its port is released.
            silent.Stop();
        }
    }

    [Fact]
    public void MainMenuLogsInFetchesTheProfileAndOffersTheCompetitionUntilEnrolled()
    {
        ShopScenes.RegisterPrefabs();
        // A first start creates and saves an account, logs in, and receives a profile with 800
        // coins. The competition dialog is offered because the player is not enrolled.
        Assert.True(ShopScenes.StartOnMainMenu(_entryPoint));
        Assert.True(NetworkManager.Instance.IsConnected);
        Assert.True(Credentials.Instance.IsSavedBefore());
        Assert.Equal(800, PlayerProfile.Current.Coins);
        Assert.True(GameObject.Find("GrabTicketDialog").activeSelf);

        ShopScenes.Click("GrabTicketDialog/YesButton");
        Assert.True(Host.RunUntil(() => GameObject.Find("SuccessDialog2") != null, 10f));
        Host.Quit();
        // After enrolling and restarting, the profile carries the current competition's number and
        // the dialog is no longer offered.
        Assert.True(ShopScenes.StartOnMainMenu(_entryPoint));
        Assert.Equal(CompetitionData.Current.Number, PlayerProfile.Current.CompetitionNumber);
        Assert.Null(GameObject.Find("GrabTicketDialog"));
    }

    [Fact]
    public void MainMenuShowsTheRateUsDialogAfterTheSetDaysOnly()
    {
        ShopScenes.MainMenu();
        Host.Frame();
        Assert.Null(GameObject.Find("RateUsDialog"));
        Host.Quit();
        // These two saved values, the second being yesterday's date as a yyyyMMdd number, make the
        // next start show the rate-us dialog, which the first start did not.
        PlayerPrefs.SetInt("pdKey", 3);
        PlayerPrefs.SetInt("dKey", int.Parse(System.DateTime.UtcNow.AddDays(-1).ToString("yyyyMMdd")));
        Host.Quit();

        ShopScenes.MainMenu();
        Host.Frame();
        Assert.True(GameObject.Find("RateUsDialog").activeSelf);
    }

    [Fact]
    public void TryAgainCreatesAnAccountWhenNoneIsSavedAndConnects()
    {
        var dialog = new ConnectionProblemDialog();
        // With no saved account, OK hides the dialog, creates an account whose name starts with
        // "player", saves it and connects.
        dialog.OkButton.SendMessage("OnClick");
        Assert.False(dialog.Visible);

        Assert.True(Host.RunUntil(() => NetworkManager.Instance.IsConnected, 10f));
        Assert.True(Credentials.Instance.IsSavedBefore());
        Assert.StartsWith("player", Credentials.Instance.UserName);
    }

    [Fact]
    public void TryAgainConnectsWithTheSavedAccount()
    {
        string[] account = null;
        // An account is made on the server first and saved, so the retry must log in with it and
        // keep its name.
        NetworkManager.Instance.CreateAccount(_entryPoint + "account", null, (err, login, password) => account = new[] { login, password });
        Assert.True(Host.RunUntil(() => account != null, 10f));
        Credentials.Instance.Set(account[0], account[1]);

        new ConnectionProblemDialog().OkButton.SendMessage("OnClick");
        Assert.True(Host.RunUntil(() => NetworkManager.Instance.IsConnected, 10f));
        Assert.Equal(account[0], Credentials.Instance.UserName);
    }

    [Fact]
    public void TryAgainThatFailsShowsTheDialogAgain()
    {
        NetworkManager.Instance.EntryPointAddress = Unreachable;
        var dialog = new ConnectionProblemDialog();
        dialog.OkButton.SendMessage("OnClick");
        // GameObject.Find sees only active objects, so this waits for the dialog to be shown again
        // once the retry fails. Nothing is saved when account creation fails.
        Assert.True(Host.RunUntil(() => GameObject.Find("ConnectionProblemDialog") != null, 10f));
        Assert.False(NetworkManager.Instance.IsConnected);
        Assert.False(Credentials.Instance.IsSavedBefore());
    }

    [Fact]
    public void VersionAndLevelLabelsShowTheirValues()
    {
        SceneManager.LoadScene("Level3");
        Host.Frame();
        UILabel version = new GameObject("Version").AddComponent<UILabel>();
        version.gameObject.AddComponent<GameVersion>();
        UILabel level = new GameObject("Level").AddComponent<UILabel>();
        level.gameObject.AddComponent<LevelIndexViewer>();
        Host.Frame();

        Assert.Equal("1.0.0", version.text);
        // The level label shows the loaded scene's name and is then deactivated.
        Assert.Equal("Level3", level.text);
        Assert.False(level.gameObject.activeSelf);
    }

    [Fact]
    public void DelayedTweenMovesByItsDirectionAfterTheDelay()
    {
        var go = new GameObject("Title");
        go.AddComponent<DelayedTween>().Direction = new Vector3(0f, -100f, 0f);

        // The tween waits for about a second, moves during the next, and comes to rest on its full
        // Direction: at 1.5 s y is partway, at 2.5 s it is -100.
        Host.Seconds(1f);
        Assert.Equal(Vector3.zero, go.transform.position);
        Host.Seconds(0.5f);
        Assert.InRange(go.transform.position.y, -90f, -10f);
        Host.Seconds(1f);
        Assert.Equal(new Vector3(0f, -100f, 0f), go.transform.position);
    }

    [Fact]
    public void CursorTweenerBackgroundAndStreamerDoWhatTheirCodeSays()
    {
        Camera camera = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        camera.transform.position = new Vector3(2f, 0f, -10f);
        BattleScene.MouseCursor cursor = new GameObject("Cursor").AddComponent<BattleScene.MouseCursor>();
        cursor.Camera1 = camera;
        var background = new GameObject("Background");
        background.transform.position = new Vector3(0f, -1f, 10f);
        background.AddComponent<BattleScene.Background>();
        UIWidget container = new GameObject("Container").AddComponent<UIWidget>();
        CharacterColorTweener tweener = container.gameObject.AddComponent<CharacterColorTweener>();
        tweener.UIContainer = container;
        tweener.CharacterMesh = container.gameObject.AddComponent<SkinnedMeshRenderer>();
        container.alpha = 0.5f;
        Input.mousePosition = new Vector3(Screen.width / 2f, Screen.height / 2f, 10f);
        Host.Frame();

        Assert.False(Cursor.visible);
        // The cursor hides the system cursor and follows the screen-centre mouse at depth 10. From
        // the camera at z -10 that lands on z 0, with x 2 like the camera.
        Assert.Equal(new Vector3(2f, 0f, 0f), cursor.transform.position);
        Assert.Equal(2f, background.transform.position.x);
        Assert.Equal(-1f - 0.5f + background.transform.localScale.y * 0.5f, background.transform.position.y, 3);
        // The background follows the camera's x and is scaled to the view height at its distance
        // of 10 - (-10) = 20: 2 × 20 × tan 30° ≈ 23.09, for a 60 degree field of view.
        Assert.Equal(2f * 20f * Mathf.Tan(30f * Mathf.Deg2Rad), background.transform.localScale.y, 3);
        // The tweener copies the container's alpha of 0.5 into the mesh material's color.
        Assert.Equal(0.5f, tweener.CharacterMesh.sharedMaterial.color.r, 3);

        bool started = false;
        var streamer = new YoutubeExtractor.AduioStreamer(new YoutubeExtractor.VideoInfo());
        streamer.StreamStarted += (sender, e) => started = true;
        // StreamStarted is raised within Execute itself, since the flag is checked without running
        // a frame.
        streamer.Execute();
        Assert.True(started);
    }
}
