/*
 * Calls the shop server's endpoints directly through UnitNetworkController's static methods. Each
 * call is wrapped in Wait, so the test pumps frames until the callback fires. The result is read
 * either from the callback's response or from a fresh profile request. Every test starts from a
 * new player logged in on the in-process server. The leaderboard test logs in three players in
 * turn, so the ranking spans all of them.
 */
using System.Linq;
using Data;
using LeopotamGroup.Network;
using Xunit;
using static TiledObjects.MovingObjects.UnitNetworkController;

// The server's rules that the screens' tests (PlayerInfoTests, ShopTests, LeaderboardTests) do not reach, through UnitNetworkController's calls.
public class ShopServerTests : ScreenTestHost
{
    [Fact]
    public void BoughtNicknameChangeCountsAsAChance()
    {
        LogInAsNewPlayer();
        // The callback's data is discarded, so the profile is fetched again to see the effect: one
        // bought nickname change shows as one chance.
        Wait(done => BuyChangeNickname((err, data) => done()));
        Assert.Equal(1, RequestProfile().Chances);
    }

    [Fact]
    public void CharacterWithoutTheCoinsIsRefusedAndOneBoughtWithMoneyIsUnlockedAndActive()
    {
        LogInAsNewPlayer();
        // A new player's coin purchase of character 1 is refused, and the unit list keeps only the
        // starting character.
        Wait(done => BuyUnitCoins(1, (err, data) => done()));
        Assert.Equal(new[] { 0 }, RequestProfile().Units);
        Wait(done => UnlockUnit(2, (err, data) => done()));
        Assert.Equal(new[] { 0, 2 }, PlayerProfile.Current.Units);
        Assert.Equal(2, PlayerProfile.Current.ActiveUnit);
        // Unit 2 is already owned, so unlocking both only appends 1. The list keeps the order in
        // which units were gained.
        Wait(done => UnlockUnits(new[] { 1, 2 }, (err, data) => done()));
        Assert.Equal(new[] { 0, 2, 1 }, RequestProfile().Units);
    }

    [Fact]
    public void PiecesMakeAnArtefactAndBothSellOnlyWhileHeld()
    {
        LogInAsNewPlayer();
        int ankh = ItemsCollection.Ankh.ID_INT, scarab = ItemsCollection.Scarab.ID_INT;
        // The second ankh piece completes the artefact: the pieces list empties and the artefact
        // count becomes one.
        Wait(done => AddPiece(ankh, 1, ankh, (err, data) => done()));
        Wait(done => AddPiece(ankh, 2, ankh, (err, data) => done()));
        Assert.Equal(1, PlayerProfile.Current.Ankhes);
        Assert.Empty(PlayerProfile.Current.AnkhPieces);

        SellPieceResponse? piece = Wait<SellPieceResponse?>(done => SellPiece(scarab, 2, (err, r) => done(r)));
        Assert.Equal(900, piece.Value.coins);
        Assert.Equal(new[] { 0 }, piece.Value.pieces);
        // Repeating each sale leaves the coin total unchanged. A second sale of the same piece or
        // artefact returns the same 900 and 1900 as the first.
        Assert.Equal(900, Wait<SellPieceResponse?>(done => SellPiece(scarab, 2, (err, r) => done(r))).Value.coins);
        SellArtefactResponse? artefact = Wait<SellArtefactResponse?>(done => SellArtefact(ankh, (err, r) => done(r)));
        Assert.Equal(1900, artefact.Value.coins);
        Assert.Equal(0, artefact.Value.artefacts);
        Assert.Equal(1900, Wait<SellArtefactResponse?>(done => SellArtefact(ankh, (err, r) => done(r))).Value.coins);
    }

    [Fact]
    public void MatchResultsRankPlayersByWins()
    {
        string[] names = { "Ann", "Ben", "Cid" };
        // Each row is one player's submitted results, and the expected scores are 2, 1 and 0.
        // Ben's statistics show 1 counted as a win and -1 as a loss.
        int[][] results = { new[] { 1, 1 }, new[] { -1, 1 }, new[] { -2 } };
        for (int i = 0; i < names.Length; i++)
        {
            LogInAsNewPlayer();
            // Wait runs the call at once inside the loop, so names[i] is read during that player's
            // own turn.
            Wait(done => ChangeNickName(names[i], (err, data) => done()));
            foreach (int result in results[i])
                Wait(done => SubmitMatchResult(result, 12.5f, (err, data) => done()));
        }

        TopTen? top = Wait<TopTen?>(done => GetTopTen(LeaderboardType.Global, (err, t) => done(t)));
        Assert.Equal(names, top.Value.Scores.Select(s => s.name));
        Assert.Equal(new[] { 2f, 1f, 0f }, top.Value.Scores.Select(s => s.score));
        GetRankResponse? rank = Wait<GetRankResponse?>(done => GetRank(LeaderboardType.Global, (err, r) => done(r)));
        Assert.Equal(2, rank.Value.rank);
        Statistics ben = Wait<Statistics>(done => NetworkManager.Instance.GetStatistics("Ben", (name, s) => done(s)));
        Assert.Equal(new[] { 1, 1, 0 }, new[] { ben.NoWins, ben.NoLoses, ben.NoRetreats });
    }
}
