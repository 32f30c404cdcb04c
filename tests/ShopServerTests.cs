using System.Collections.Generic;
using Data;
using LeopotamGroup.Network;
using LeopotamGroup.Serialization;
using Player;
using UnityEngine;
using Xunit;

// The commands the shop, the player-info screen, the leaderboard and the match send (UnitNetworkController), against the server stand-in.
public class ShopServerTests : TestHost
{
    // The fields of UnitNetworkController's reply structs, by their names (filled by the deserializer).
#pragma warning disable CS0649
    class Reply
    {
        public int coins, count, artefacts, newSlots, activeUnit, rank;
        public float score;
        public int[] powerups, res, pus, eqs, pieces, units;
        public List<string> TopTen;
    }
#pragma warning restore CS0649

    readonly GameServer.Server _server = new GameServer.Server(0);
    readonly string _entryPoint;

    public ShopServerTests()
    {
        _server.Start();
        _entryPoint = "http://127.0.0.1:" + _server.Port + "/";
        NetworkManager.Instance.EntryPointAddress = _entryPoint;
    }

    public override void Dispose()
    {
        base.Dispose();
        _server.Stop();
    }

    static T Wait<T>(System.Action<System.Action<T>> call)
    {
        bool done = false;
        T result = default(T);
        call(r => { result = r; done = true; });
        Assert.True(Host.RunUntil(() => done, 10f));
        return result;
    }

    void LogInAsNewPlayer()
    {
        if (NetworkManager.Instance.IsConnected)
        {
            NetworkManager.Instance.Disconnect();
            Host.Frame();
        }
        string[] account = Wait<string[]>(done => NetworkManager.Instance.CreateAccount(_entryPoint + "account", null, (err, login, password) => done(new[] { err, login, password })));
        Credentials.Instance.Set(account[1], account[2]);
        Assert.Null(Wait<string>(done => NetworkManager.Instance.ReConnect((err, data) => done(err))));
    }

    static string Send(string command, string payload)
    {
        string[] reply = Wait<string[]>(done => NetworkManager.Instance.Send(command, payload, (err, data) => done(new[] { err, data })));
        Assert.Null(reply[0]);
        return reply[1];
    }

    static Reply Ask(string command, string c, string p = null)
    {
        return JsonSerialization.Deserialize<Reply>(Send(command, Message(c, p)));
    }

    static string Message(string c, string p)
    {
        return JsonSerialization.Serialize(new NetworkMessage { Command = c, Payload = p });
    }

    static PlayerProfile Profile()
    {
        return JsonSerialization.Deserialize<PlayerProfile>(Send("gtl", null));
    }

    [Fact]
    public void NicknamesAreChangedUnlessEmptyOrTaken()
    {
        LogInAsNewPlayer();
        Assert.Equal(string.Empty, Send("cnn", "Bob"));
        Assert.Equal(string.Empty, Send("bcnn", null));
        Assert.Equal(1, Profile().Chances);
        Assert.Equal("Bob", Profile().Nickname);

        LogInAsNewPlayer();
        Assert.Equal("Nickname empty.", Send("cnn", ""));
        Assert.Equal("Nickname already taken.", Send("cnn", "Bob"));
        Assert.Null(Profile().Nickname);
    }

    [Fact]
    public void CharactersAreBoughtWithCoinsUnlockedAndActivated()
    {
        LogInAsNewPlayer();
        Assert.Equal("hack attempt", Send("bunc", Message(null, "1")));
        Assert.Equal(2300, Ask("adc", "1500").coins);

        Reply bought = Ask("bunc", null, "1");
        Assert.Equal(new[] { 0, 1 }, bought.units);
        Assert.Equal(1, bought.activeUnit);
        Assert.Equal(300, bought.coins);
        Assert.Equal("hack attempt", Send("bunc", Message(null, "1")));

        Assert.Equal(0, Ask("aun", null, "0").activeUnit);
        Assert.Equal(0, Ask("aun", null, "2").activeUnit);
        Reply unlocked = Ask("unu", null, "2");
        Assert.Equal(new[] { 0, 1, 2 }, unlocked.units);
        Assert.Equal(2, unlocked.activeUnit);
        Assert.Equal("hack attempt", Send("unu", Message(null, "0")));
    }

    [Fact]
    public void PowerupsAndSlotsAreBoughtEquippedAndConsumedWhileCoinsLast()
    {
        LogInAsNewPlayer();
        Reply consumed = Ask("cpu", "1");
        Assert.Equal(new[] { 2, 3, 4, 5 }, consumed.pus);
        Assert.Equal(new[] { 2, 3, 4, 5 }, consumed.eqs);

        Reply bought = Ask("bpu", "1");
        Assert.Equal(600, bought.coins);
        Assert.Equal(new[] { 2, 3, 4, 5, 1 }, bought.powerups);
        Assert.Equal(new[] { 2, 3, 4, 5, 1 }, Ask("eqp", "1", "1").res);
        Assert.Equal(new[] { 2, 3, 4, 5 }, Ask("eqp", "1", "0").res);

        Reply slot = Ask("bus", "2");
        Assert.Equal(350, slot.coins);
        Assert.Equal(2, slot.newSlots);
        Assert.Equal("not enough coins", Send("bus", Message("3", null)));
        Ask("cpu", "4");
        Assert.Equal(100, Ask("bpu", "4").coins);
        Ask("cpu", "1");
        Assert.Equal("not enough coins", Send("bpu", Message("1", null)));
        Assert.Equal(100, Profile().Coins);
    }

    [Fact]
    public void PiecesMakeArtefactsAndBothSell()
    {
        LogInAsNewPlayer();
        Assert.Equal(new[] { 0, 3, 1 }, Ask("adp", "0", "1").pieces);
        Assert.Equal(new[] { 0, 3, 1 }, Ask("adp", "0", "1").pieces);
        Reply made = Ask("adp", "0", "2");
        Assert.Equal(1, made.count);
        Assert.Empty(made.pieces);
        Assert.Equal(2, Wait<Statistics>(done => NetworkManager.Instance.GetStatistics(Credentials.Instance.DisplayName, (name, s) => done(s))).NoPieces);

        Reply soldPiece = Ask("spi", "1", "2");
        Assert.Equal(900, soldPiece.coins);
        Assert.Equal(new[] { 0 }, soldPiece.pieces);
        Reply soldArtefact = Ask("sar", "0");
        Assert.Equal(1900, soldArtefact.coins);
        Assert.Equal(0, soldArtefact.artefacts);
        Assert.Equal(1900, Ask("sar", "0").coins);
    }

    [Fact]
    public void EarnedCoinsAddUpUntilConsumed()
    {
        LogInAsNewPlayer();
        Assert.Null(Send("ecs", Message("50", null)));
        Assert.Equal(850, Profile().Coins);
        Assert.Equal(50, Profile().EarnedCoins);
        Send("cec", null);
        Assert.Equal(0, Profile().EarnedCoins);
        Assert.Equal(string.Empty, Send("biap", Message("coins_pack_1", null)));
        Assert.Equal("hack attempt", Send("biap", Message("free_coins", null)));
    }

    [Fact]
    public void MatchResultsRankPlayersByWins()
    {
        string[] names = { "Ann", "Ben", "Cid" };
        int[][] results = { new[] { 1, 1 }, new[] { -1, 1 }, new[] { -2 } };
        for (int i = 0; i < names.Length; i++)
        {
            LogInAsNewPlayer();
            Send("cnn", names[i]);
            foreach (int result in results[i])
                Send("smr", JsonSerialization.Serialize(new NetworkMessage { Target = names[i], Command = result.ToString(), Payload = "12.5" }));
        }

        Assert.Equal(new[] { "Ann", "2", "Ben", "1", "Cid", "0" }, JsonSerialization.Deserialize<Reply>(Send("tot", "1")).TopTen);
        Reply rank = Ask("gra", "Cid", "1");
        Assert.Equal(2, rank.rank);
        Assert.Equal(0f, rank.score);
        Statistics ben = Wait<Statistics>(done => NetworkManager.Instance.GetStatistics("Ben", (name, s) => done(s)));
        Assert.Equal(new[] { 1, 1, 0 }, new[] { ben.NoWins, ben.NoLoses, ben.NoRetreats });
    }
}
