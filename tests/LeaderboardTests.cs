/*
 * Drives the leaderboard screen against accounts created for each test and waits with
 * Host.RunUntil while the rows fill. It checks the rows' order and ranks, the statistics panel
 * that one row at a time shows, and the UI lock while a tab waits for its data.
 */
using System.Linq;
using Common;
using Leaderboard;
using UnityEngine;
using Xunit;
using static ShopScenes;

public class LeaderboardTests : ScreenTestHost
{
    [Fact]
    public void TopTenRowsAreFilledInOrderAndTheOwnRankAddedBelow()
    {
        string[] others = Enumerable.Range(0, 10).Select(i => CreateAccount()).ToArray();
        string login = LogInAsNewPlayer();
        Load("Leaderboard");
        Transform rows = ShopScenes.Leaderboard().TopTenNonPrizePopulator.ScoresViewer.transform;
        // Eleven rows are expected: the ten other accounts, then the player's own row below them.
        Assert.True(Host.RunUntil(() => rows.childCount == 11 && rows.GetChild(0).name.StartsWith("00"), 10f));

        UserScoreVisualItem[] items = rows.GetComponentsInChildren<UserScoreVisualItem>();
        Assert.Equal(others.Concat(new[] { login }), items.Select(item => item.UserName.text));
        Assert.Equal(Enumerable.Range(1, 11).Select(rank => rank.ToString()), items.Select(item => item.RankText.text));
        Assert.True(items[0].StatisticsRoot.gameObject.activeSelf);
        Assert.Equal("0", items[0].NoWins.text);

        // Clicking a row opens its statistics and closes those of the row that had them open,
        // without locking the UI.
        items[3].SendMessage("OnClick");
        Assert.True(items[3].StatisticsRoot.gameObject.activeSelf);
        Assert.False(items[0].StatisticsRoot.gameObject.activeSelf);
        Assert.False(Globals.Instance.UILocked);
    }

    [Fact]
    public void GlobalTabTappedWhileTheFirstLoadIsAwaitedIsFilledAndUnlocked()
    {
        string login = LogInAsNewPlayer();
        Load("Leaderboard");
        Controller leaderboard = ShopScenes.Leaderboard();
        // The Global tab is tapped while the loading indicator shows, so the first load is still
        // pending; the tap locks the UI.
        Assert.True(Host.RunUntil(() => GameObject.Find("LoadingIndicator") != null, 10f));
        leaderboard.GlobalButton.SendMessage("OnClick");
        Assert.True(Globals.Instance.UILocked);

        // Once that load arrives, the UI is unlocked and the tab is filled, here with the player's
        // own row only.
        Assert.True(Host.RunUntil(() => !Globals.Instance.UILocked, 10f));
        Assert.Equal(new[] { login }, leaderboard.TopTenNonPrizePopulator.ScoresViewer.GetComponentsInChildren<UserScoreVisualItem>().Select(item => item.UserName.text));
    }
}
