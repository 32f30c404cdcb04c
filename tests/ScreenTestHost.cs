using System;
using LeopotamGroup.Network;
using Player;
using TiledObjects.MovingObjects;
using UnityEngine;
using Xunit;

// What the server backs: an in-process server, a new player logged in with the profile requested, and the prefabs of the screens' scenes (example/ShopScenes.cs).
public abstract class ScreenTestHost : TestHost
{
    /// <summary>
    /// The port given here is 0. The port actually used is read back from Server.Port to build the
    /// entry point.
    /// </summary>
    protected readonly GameServer.Server Server = new GameServer.Server(0);
    protected readonly string EntryPoint;

    protected ScreenTestHost()
    {
        Server.Start();
        EntryPoint = "http://127.0.0.1:" + Server.Port + "/";
        NetworkManager.Instance.EntryPointAddress = EntryPoint;
        ShopScenes.RegisterPrefabs();
    }

    public override void Dispose()
    {
        base.Dispose();
        Server.Stop();
    }

    /// <summary>
    /// This turns a callback call into a blocking one. It runs frames until the callback fires,
    /// fails the test after 10 seconds, and returns the callback's argument.
    /// </summary>
    protected static T Wait<T>(Action<Action<T>> call)
    {
        bool done = false;
        T result = default(T);
        call(r => { result = r; done = true; });
        Assert.True(Host.RunUntil(() => done, 10f));
        return result;
    }

    protected static void Wait(Action<Action> call)
    {
        // This is the same as the typed Wait for callbacks that carry no value.
        Wait<bool>(done => call(() => done(true)));
    }

    protected string CreateAccount()
    {
        string login = null;
        Wait(done => NetworkManager.Instance.CreateAccount(EntryPoint + "account", null, (err, l, password) =>
        {
            // The new account's credentials are stored on the device so that a later login uses
            // them.
            Credentials.Instance.Set(l, password);
            login = l;
            done();
        }));
        return login;
    }

    // A new player: the device's account cleared, then the MainMenu scene opened, which logs in.
    protected string LogInAsNewPlayer()
    {
        if (NetworkManager.Instance.IsConnected)
        {
            // The extra frame lets the disconnect take effect before the credentials are cleared.
            NetworkManager.Instance.Disconnect();
            Host.Frame();
        }
        Credentials.Instance.Clear(false);
        ShopScenes.Load("MainMenu");
        Assert.True(ShopScenes.StartOnMainMenu(EntryPoint));
        return Credentials.Instance.UserName;
    }

    protected static PlayerProfile RequestProfile()
    {
        // Errors are ignored. The caller gets whatever PlayerProfile.Current holds once the reply
        // is in.
        Wait(done => UnitNetworkController.RequestProfile((err, data) => done()));
        return PlayerProfile.Current;
    }
}
