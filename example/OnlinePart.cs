using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using GamePlay;
using LeopotamGroup.Network;
using MainScreen;
using TiledObjects.MovingObjects;
using UnityEngine;
using UnityEngine.SceneManagement;

// The host's part for an online match: two devices meet on the server. The second one runs in a Peer of this process.
public static class OnlinePart
{
    const string Level = "Level4";
    static string _prefix = "";

    public static void Run(string entryPoint)
    {
        Console.WriteLine("== Online match");
        Prefix("A: ");
        LevelScene.RegisterPrefabs();
        LogIn(entryPoint);
        JoinMatcher();
        Peer peer = new Peer(typeof(OnlinePart).FullName, "Opponent", entryPoint, Path.Combine(Host.DataPath, "peer"));
        Match match = WaitForUnits();
        Say("units: " + Units(match) + ", my turn " + match.LocalPlayerTurn);
        Unit unit = match.LocalPlayer;
        LevelScene.Tap(LevelScene.Front(6, 0, 0));
        Say("tap on the platform at x 6: " + PathViewer.Instance.Balls.Count + " path balls");
        Host.RunUntil(() => !unit.GetController().Busy, 10f);
        Say("walked to " + unit.transform.position + ", moves " + unit.MadeMoves);
        Host.RunUntil(() => !match.LocalPlayerTurn, 30f);
        UILabel clock = GameObject.Find("Clock").GetComponentInChildren<UILabel>();
        string full = clock.text;
        Say("turn passed at " + Time.time.ToString("0.0") + " s, clock " + full);
        Host.RunUntil(() => clock.text != full, 10f);
        Say("the opponent's tick: clock " + clock.text);
        Host.RunUntil(() => GameObject.Find("EndOfMatchDialog") != null, 30f);
        Say("the opponent left: end-of-match dialog " + GameObject.Find("EndOfMatchDialog").transform.Find("Title").GetComponent<NGUIExtensions.UILocalizeRtlSupport>()._key);
        Say("the opponent saw my unit at " + peer.Join() + "; errors: " + Host.Exceptions.Count);
        Host.Quit();
        Prefix("");
    }

    // The second device: it plays its side, the opponent's unit following the first device's moves, and quits the game on its turn.
    public static string Opponent(string entryPoint, string dataPath)
    {
        Prefix("B: ");
        Host.DataPath = dataPath;
        Host.SleepPerFrameMs = 1;
        LevelScene.RegisterPrefabs();
        LogIn(entryPoint);
        JoinMatcher();
        Match match = WaitForUnits();
        Say("units: " + Units(match) + ", my turn " + match.LocalPlayerTurn);
        Host.RunUntil(() => match.LocalPlayerTurn, 40f);
        string at = match.EnemyPlayer.transform.position.ToString();
        Say("my turn: the opponent's unit at " + at + ", the treasure it hid in the vase " + (GameObject.Find("BigVase").transform.Find("Model/Coin") != null));
        Host.Seconds(2.5f);
        Say("quits the game; errors: " + Host.Exceptions.Count);
        Host.Quit();
        return at;
    }

    // A device started on its main menu, which logs in (an account made on its first start) and fetches the profile.
    public static void LogIn(string entryPoint)
    {
        ShopScenes.StartOnMainMenu(entryPoint);
        Say("logged in as " + Player.Credentials.Instance.DisplayName);
    }

    // The matching screen's part: the matcher joined; on a match, Match.Init and the level loaded. A level's objects are there when it loads, as in Unity.
    public static void JoinMatcher()
    {
        SceneManager.LoadScene("Matching");
        Host.Frame();
        NetworkManager network = NetworkManager.Instance;
        network.OnClientMatchedEvent += (side, info, group, opponent) =>
        {
            Say("matched: side " + side + ", group " + group + ", opponent " + opponent + ", colors " + info.localColor + "/" + info.remoteColor);
            Match.Instance.Init(side, group, opponent, info);
            SceneManager.LoadScene(Level);
        };
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name == Level)
                LevelScene.Build();
        };
        network.JoinToMatcher();
        // Nothing answers the matcher's join: a ping's answer tells it was handled.
        bool answered = false;
        network.Ping(null, (err, data) => answered = true);
        Host.RunUntil(() => answered);
    }

    // Frames at Unity's pace (1/30 s each) until both units are there, and a second more: the level gives the opponent 15 s of its clock to come, and a player looks at the level before a first tap.
    public static Match WaitForUnits()
    {
        Match match = Match.Instance;
        int sleep = Host.SleepPerFrameMs;
        Host.SleepPerFrameMs = 33;
        Host.RunUntil(() => match.Ready, 20f);
        Host.Seconds(1f);
        Host.SleepPerFrameMs = sleep;
        return match;
    }

    static string Units(Match match)
    {
        return Unit(match.LocalPlayer) + ", " + Unit(match.EnemyPlayer);
    }

    static string Unit(Unit unit)
    {
        NetworkObject networkObject = unit.NetworkController.NetworkObject;
        return unit.name + " object " + networkObject.ID + (networkObject.IsOwner ? " (mine)" : "") + " at " + unit.transform.position;
    }

    static void Say(string line)
    {
        Console.WriteLine(_prefix + line);
    }

    static void Prefix(string prefix)
    {
        _prefix = prefix;
        Debug.Output = prefix == "" ? Console.Out : new Prefixed(prefix);
    }

    sealed class Prefixed : StringWriter
    {
        readonly string _prefix;

        public Prefixed(string prefix)
        {
            _prefix = prefix;
        }

        public override void WriteLine(string value)
        {
            Console.WriteLine(_prefix + value);
        }
    }
}

// A second device in this process: its own copies of the engine stand-in, the game and this program (their statics are the whole device), run on a thread of its own.
public sealed class Peer : IDisposable
{
    readonly Context _context = new Context();
    readonly Thread _thread;
    string _result;
    Exception _error;

    // Runs the static method typeName.method(args...) of this program's copy in the peer.
    public Peer(string typeName, string method, params string[] args)
    {
        MethodInfo run = _context.LoadFromAssemblyPath(typeof(Peer).Assembly.Location).GetType(typeName).GetMethod(method);
        _thread = new Thread(() =>
        {
            try
            {
                _result = (string)run.Invoke(null, args);
            }
            catch (TargetInvocationException e)
            {
                _error = e.InnerException;
            }
        });
        _thread.IsBackground = true;
        _thread.Start();
    }

    // What the peer's method returned, once it has ended.
    public string Join()
    {
        Dispose();
        if (_error != null)
            throw new Exception("the peer failed", _error);
        return _result;
    }

    // Waits for the peer's method to end and unloads its copies.
    public void Dispose()
    {
        _thread.Join();
        _context.Unload();
    }

    class Context : AssemblyLoadContext
    {
        public Context() : base(true)
        {
        }

        protected override Assembly Load(AssemblyName name)
        {
            string own = typeof(Peer).Assembly.GetName().Name;
            if (name.Name != "Stubs" && name.Name != "Game" && name.Name != own)
                return null;
            return LoadFromAssemblyPath(Path.Combine(Path.GetDirectoryName(typeof(Peer).Assembly.Location), name.Name + ".dll"));
        }
    }
}
