using System;
using LeopotamGroup.Network;
using Player;
using TiledObjects.MovingObjects;
using UnityEngine;
using Xunit;

// The screens the server backs: an in-process server, a new player logged in with the profile requested, and the prefabs of the scenes (example/ShopScenes.cs).
public abstract class ScreenTestHost : TestHost
{
    readonly GameServer.Server _server = new GameServer.Server(0);
    protected readonly string EntryPoint;

    protected ScreenTestHost()
    {
        _server.Start();
        EntryPoint = "http://127.0.0.1:" + _server.Port + "/";
        NetworkManager.Instance.EntryPointAddress = EntryPoint;
        ShopScenes.RegisterPrefabs();
    }

    public override void Dispose()
    {
        base.Dispose();
        _server.Stop();
    }

    protected static void Wait(Action<Action> call)
    {
        bool done = false;
        call(() => done = true);
        Assert.True(Host.RunUntil(() => done, 10f));
    }

    protected string CreateAccount()
    {
        string login = null;
        Wait(done => NetworkManager.Instance.CreateAccount(EntryPoint + "account", null, (err, l, password) =>
        {
            Credentials.Instance.Set(l, password);
            login = l;
            done();
        }));
        return login;
    }

    protected string LogInAsNewPlayer()
    {
        if (NetworkManager.Instance.IsConnected)
        {
            NetworkManager.Instance.Disconnect();
            Host.Frame();
        }
        string login = CreateAccount();
        Wait(done => NetworkManager.Instance.ReConnect((err, data) => done()));
        RequestProfile();
        return login;
    }

    protected static PlayerProfile RequestProfile()
    {
        Wait(done => UnitNetworkController.RequestProfile((err, data) => done()));
        return PlayerProfile.Current;
    }
}
