/*
 * Tests NetworkManager against the server that the host provides: login, refused connections,
 * replies and events, object states shared in a group, and pending requests when the link drops.
 * Wait<T> turns a request that answers through a callback into a returned value. Peer runs a
 * static method of this class, given by type and method name, as a second device with its own data
 * path; Join returns that method's string result.
 */
using System.Collections.Generic;
using System.IO;
using Data;
using LeopotamGroup.Network;
using LeopotamGroup.Serialization;
using Player;
using TiledObjects.MovingObjects;
using UnityEngine;
using Xunit;

public class NetworkTests : ScreenTestHost
{
    [Fact]
    public void LogInCreatesAnAccountConnectsAndAnswersRequests()
    {
        LogInAsNewPlayer();
        Assert.True(NetworkManager.Instance.IsConnected);

        // A fresh account starts with no wins.
        Statistics statistics = Wait<Statistics>(done => NetworkManager.Instance.GetStatistics(Credentials.Instance.DisplayName, (name, s) => done(s)));
        Assert.Equal(0, statistics.NoWins);
    }

    [Fact]
    public void WrongCredentialsAndASecondConnectWhileTheFirstIsOpeningAreRefused()
    {
        LogInAsNewPlayer();
        string url = Wait<string>(done => NetworkManager.Instance.RequestEntryPoint(EntryPoint, (err, data) => done(data)));
        NetworkManager.Instance.Disconnect();
        // One frame lets the disconnect take effect before the next connect.
        Host.Frame();

        string disconnected = null;
        NetworkManager.Instance.OnNetworkDisconnectedEvent += reason => disconnected = reason;
        string error = Wait<string>(done => NetworkManager.Instance.Connect(url, Credentials.Instance.UserName, "wrong", (err, data) => done(err)));

        // With a wrong password, the callback and the disconnect event both carry
        // InvalidCredentialsError, and no connection remains.
        Assert.Equal(NetworkManager.InvalidCredentialsError, error);
        Assert.Equal(NetworkManager.InvalidCredentialsError, disconnected);
        Assert.False(NetworkManager.Instance.IsConnected);

        // first starts at "none" rather than null, because null is the success value the callback
        // delivers.
        string first = "none", second = null;
        NetworkManager.Instance.Connect(url, Credentials.Instance.UserName, Credentials.Instance.Password, (err, data) => first = err);
        // This second Connect is issued while the first is still opening. The first succeeds with
        // a null error; the second is refused with an error.
        NetworkManager.Instance.Connect(url, Credentials.Instance.UserName, Credentials.Instance.Password, (err, data) => second = err);
        Assert.True(Host.RunUntil(() => first != "none", 10f));
        Assert.Null(first);
        Assert.NotNull(second);
        Assert.True(NetworkManager.Instance.IsConnected);
    }

    [Fact]
    public void AnObjectsStateReachesTheGroupWithoutTheBytesOfAnEarlierLongerOne()
    {
        string login = LogInAsNewPlayer();
        var joined = new List<string>();
        NetworkManager.Instance.OnJoinedGroupEvent += (user, group) => joined.Add(user);
        NetworkManager.Instance.JoinToGroup("room");
        Assert.True(Host.RunUntil(() => joined.Contains(login), 10f));
        Peer peer = new Peer("NetworkTests", "ReceiveStates", EntryPoint, Path.Combine(Host.DataPath, "peer"));
        // Two joins are counted: this device's and the peer's.
        Assert.True(Host.RunUntil(() => joined.Count == 2, 20f));

        int sent = 0;
        NetworkObject unit = new GameObject("Unit").AddComponent<NetworkObject>();
        // The first state written is "a longer state", and every later one is "short".
        unit.OnSendEvent += writer => writer.Write(sent++ == 0 ? "a longer state" : "short");
        unit.ID = 5;
        unit.Group = "room";
        // The send handler is attached before IsOwner is set, so the object's first state is
        // counted too.
        unit.IsOwner = true;
        Assert.True(Host.RunUntil(() => sent == 2, 10f));

        // The peer reports 15 and 6, one more than the 14 and 5 characters of the two strings. A
        // second length of 15 would mean bytes of the first state had been carried over.
        Assert.Equal("15 6", peer.Join());
    }

    // The other device in the group: its copy of object 5 notes the length of each state it receives.
    public static string ReceiveStates(string entryPoint, string dataPath)
    {
        Host.DataPath = dataPath;
        ShopScenes.StartOnMainMenu(entryPoint);
        var lengths = new List<long>();
        NetworkObject unit = new GameObject("Unit").AddComponent<NetworkObject>();
        unit.ID = 5;
        // Records the length of each received stream. Join gets these lengths joined by spaces,
        // and gets fewer of them if the 20-second wait runs out.
        unit.OnReceiveEvent += reader => lengths.Add(reader.BaseStream.Length);
        NetworkManager.Instance.JoinToGroup("room");
        Host.RunUntil(() => lengths.Count == 2, 20f);
        Host.Quit();
        return string.Join(" ", lengths);
    }

    [Fact]
    public void PendingCallbacksFailWithTheReasonWhenTheConnectionIsLost()
    {
        LogInAsNewPlayer();
        string disconnected = null;
        NetworkManager.Instance.OnNetworkDisconnectedEvent += reason => disconnected = reason;
        string error = null;
        // A request for a command the server does not know stays pending when the server is
        // stopped.
        NetworkManager.Instance.Send("unknown", null, (err, data) => error = err);
        Server.Stop();

        Assert.True(Host.RunUntil(() => disconnected != null, 10f));
        Assert.Equal(NetworkManager.UnknownError, disconnected);
        // The pending callback fails with the same reason as the disconnect event.
        Assert.Equal(NetworkManager.UnknownError, error);
        // Once disconnected, new requests fail at once with DisconnectedError, including those
        // made through UnitNetworkController.
        Assert.Equal(NetworkManager.DisconnectedError, Wait<string>(done => NetworkManager.Instance.Send("gst", "x", (err, data) => done(err))));
        Assert.Equal(NetworkManager.DisconnectedError, Wait<string>(done => UnitNetworkController.RequestProfile((err, data) => done(err))));
        Assert.Equal(NetworkManager.DisconnectedError, Wait<string>(done => UnitNetworkController.BuySlot(1, (err, data) => done(err))));
    }

    [Fact]
    public void RepliesGoToTheirCallbackAndEventsToTheirCommand()
    {
        string login = LogInAsNewPlayer();
        var joined = new List<string>();
        NetworkManager.Instance.OnJoinedGroupEvent += (user, group) => joined.Add(user + "@" + group);
        NetworkMessage created = null;
        bool owner = false;
        NetworkManager.Instance.OnCreateNetworkObjectEvent += (isOwner, msg) => { owner = isOwner; created = msg; };

        string count = null, group = null;
        NetworkManager.Instance.JoinToGroup("room", (err, data) => group = data);
        NetworkManager.Instance.GetGroupUserCount("room", (err, data) => count = data);
        NetworkManager.Instance.CreateGroupObject("room", "unit");
        // All three must arrive: the reply to the count request, the create event and the join
        // event.
        Assert.True(Host.RunUntil(() => count != null && created != null && joined.Count == 1, 10f));

        // Replies reach the callback of their own request: the join answers "room" and the count
        // answers "1". Events go to their handlers: the join carries the login and the group, and
        // the object is created with this client as owner and with the sent payload.
        Assert.Equal("room", group);
        Assert.Equal("1", count);
        Assert.Equal(login + "@room", joined[0]);
        Assert.True(owner);
        Assert.Equal("unit", created.Payload);
    }

    // The game's server reads these names; the server stand-in shares the class, so only this guards them.
    [Fact]
    public void MessagesUseTheWireNames()
    {
        string json = JsonSerialization.Serialize(new NetworkMessage { ID = 7, Command = "s2g", Target = "g", Payload = "x" });
        // The wire keys are "i", "c", "t" and "p" for ID, Command, Target and Payload, in that
        // order.
        Assert.Equal("{\"i\":7,\"c\":\"s2g\",\"t\":\"g\",\"p\":\"x\"}", json);
    }
}
