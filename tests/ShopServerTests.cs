using System.Collections.Generic;
using Data;
using LeopotamGroup.Network;
using LeopotamGroup.Serialization;
using Player;
using UnityEngine;
using Xunit;

// The server stand-in's rules for what the screens' tests (PlayerInfoTests, ShopTests, LeaderboardTests) do not reach: commands as UnitNetworkController sends them.
public class ShopServerTests : ScreenTestHost
{
    // The fields of UnitNetworkController's reply structs, by their names (filled by the deserializer).
#pragma warning disable CS0649
    class Reply
    {
        public int coins, count, artefacts, activeUnit, rank;
        public float score;
        public int[] pieces, units;
        public List<string> TopTen;
    }
#pragma warning restore CS0649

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
    public void BoughtNicknameChangesCountAsChancesAndEmptyNamesAreRefused()
    {
        LogInAsNewPlayer();
        Assert.Equal(string.Empty, Send("bcnn", null));
        Assert.Equal(1, Profile().Chances);
        Assert.Equal("Nickname empty.", Send("cnn", ""));
    }

    [Fact]
    public void CharactersBeyondTheRulesAreHackAttemptsAndUnlockedByTheirPurchase()
    {
        LogInAsNewPlayer();
        Assert.Equal("hack attempt", Send("bunc", Message(null, "1")));
        Assert.Equal(0, Ask("aun", null, "2").activeUnit);
        Reply unlocked = Ask("unu", null, "2");
        Assert.Equal(new[] { 0, 2 }, unlocked.units);
        Assert.Equal(2, unlocked.activeUnit);
        Assert.Equal("hack attempt", Send("unu", Message(null, "0")));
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
    public void InAppPurchasesAreCheckedAgainstTheCatalogue()
    {
        LogInAsNewPlayer();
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
