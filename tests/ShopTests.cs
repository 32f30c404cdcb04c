/*
 * Walks the shop scene as a player would, clicking its named buttons and reading its grids and
 * labels, with the in-process server settling every purchase. Most tests start from a new player
 * whose power-ups have all been consumed, so the profile's slot shows empty. Purchases go through
 * BuySelected, which waits until the network message queue drains. One test follows coins from a
 * power-up bought to a slot refused. The coins-tab tests drive the in-app purchase manager through
 * a cancelled purchase and a paid one.
 */
using System.IO;
using System.Linq;
using Data;
using LeopotamGroup.Network;
using Misc;
using Shop;
using Soomla.Store;
using TiledObjects.MovingObjects;
using UI.Shop;
using Universal.FX;
using UnityEngine;
using Xunit;
using static ShopScenes;

public class ShopTests : ScreenTestHost
{
    // A new player after a match that used all five power-ups: their slot is empty.
    void LogInWithoutPowerups()
    {
        LogInAsNewPlayer();
        // Consuming each power-up in turn empties the owned list. IapManager is touched after the
        // log-in, ahead of the shop scene that uses it.
        foreach (Item powerup in ItemsCollection.Powerups)
            Wait(done => UnitNetworkController.ConsumePowerup(powerup.ID_INT, (err, owned, equipped) => done()));
        Assert.Empty(PlayerProfile.Current.Powerups);
        IapManager.Instance.Touch();
    }

    static void OpenPowerupsTab()
    {
        Load("Shop");
        ShopScenes.Shop();
        Host.Frame();
        Click("PowerupsButton");
        Host.Frame();
    }

    static string[] Items(string grid)
    {
        // Returns the children's names in hierarchy order, so the asserted arrays also check the
        // order of the grid's items.
        return Find(grid).transform.Cast<Transform>().Select(t => t.name).ToArray();
    }

    static void BuySelected()
    {
        Click("BuyButton");
        // The 1.1 seconds pass before the message queue is polled, and one last frame follows once
        // it is empty. The grids checked next therefore reflect the server's reply.
        Host.Seconds(1.1f);
        Assert.True(Host.RunUntil(() => !NetworkManager.Instance.HasMessages, 10f));
        Host.Frame();
    }

    [Fact]
    public void PowerupIsBoughtAndEquippedThenASlotWhileCoinsLast()
    {
        LogInWithoutPowerups();
        UnitNetworkController.EarnCoins(50);
        Assert.True(Host.RunUntil(() => PlayerProfile.Current.EarnedCoins == 50, 10f));
        RequestProfile();
        OpenPowerupsTab();
        Assert.True(Host.RunUntil(() => PlayerProfile.Current.EarnedCoins == 0, 10f));
        // The earned 50 show as +50 in the pocket viewer once opening the tab has drained
        // EarnedCoins to zero.
        Assert.Equal("+50", Object.FindObjectOfType<PocketViewer>().EarnedCoins.text);
        Assert.Equal(new[] { "NewSlot", "BuySlotButton(Clone)" }, Items("PlayerProfileGrid"));

        Click("NewSlot");
        Host.Frame();
        Assert.Equal(new[] { "TNT", "Trampoline", "Slime", "Superpil", "Matches" }, Items("PowerupsGrid"));
        // The preview shows the first power-up, TNT. Its price of 200 is what the buy spends: the
        // coin label falls from 850 to 650.
        Assert.Equal("200", Find("Preview/Price").GetComponent<UILabel>().text);
        BuySelected();
        Assert.Equal(new[] { "TNT", "BuySlotButton(Clone)" }, Items("PlayerProfileGrid"));
        Assert.Equal("650", Find("Coins").GetComponent<UILabel>().text);
        PlayerProfile profile = RequestProfile();
        Assert.Equal(new[] { 1 }, profile.EquippedPowerups);
        Assert.Equal(0, profile.EarnedCoins);

        // Clicking the equipped TNT in the profile grid unequips it on the server, which empties
        // the equipped list.
        Click("TNT");
        Assert.True(Host.RunUntil(() => !NetworkManager.Instance.HasMessages, 10f));
        Assert.Empty(PlayerProfile.Current.EquippedPowerups);

        Click("BuySlotButton(Clone)");
        // The next slot costs 250, so after the purchase coins go from 650 to 400 and NewSlots
        // reaches 2.
        Assert.Equal("= 250", Find("BuySlotDialog/Hint").GetComponent<UILabel>().text);
        Host.Seconds(0.2f);
        Click("BuySlotDialog/YesButton");
        Assert.True(Host.RunUntil(() => PlayerProfile.Current.NewSlots == 2, 10f));
        Assert.Equal(new[] { "TNT", "NewSlot", "BuySlotButton(Clone)" }, Items("PlayerProfileGrid"));
        Assert.Equal(400, PlayerProfile.Current.Coins);

        // The two seconds let the dialog close before the next slot purchase. This one is refused
        // and opens the in-app screen, leaving slots at 2 and coins at 400.
        Host.Seconds(2f);
        Click("BuySlotButton(Clone)");
        Host.Seconds(0.2f);
        Click("BuySlotDialog/YesButton");
        Assert.True(Host.RunUntil(() => ShopTabs.Current.IsIapScreenVisible(), 10f));
        Assert.Equal(2, RequestProfile().NewSlots);
        Assert.Equal(400, PlayerProfile.Current.Coins);
    }

    [Fact]
    public void PreviewedPowerupsVideoPlaysFullScreen()
    {
        LogInWithoutPowerups();
        OpenPowerupsTab();
        Click("NewSlot");
        Host.Frame();
        var log = new StringWriter();
        Debug.Output = log;
        // Debug output is captured only around the click, so the log holds just the full-screen
        // movie line that the click produces.
        Click("PlayVideoButton");
        Debug.Output = System.Console.Out;
        Assert.True(YoutubeManager.Instance.IsVideoPlaying);
        Assert.Contains("Full-screen movie: https://www.youtube.com/watch?v=&resolution=360", log.ToString());
        // One frame later the video is no longer playing.
        Host.Frame();
        Assert.False(YoutubeManager.Instance.IsVideoPlaying);
    }

    [Fact]
    public void PowerupRefusedForWantOfCoinsLeadsToTheCoinsTabWhereAPurchaseEndsCancelled()
    {
        LogInWithoutPowerups();
        // Buying slots 2 and 3 first spends the coins, so the 200-coin power-up is refused and the
        // buy leads to the coins tab. The profile ends at 50 coins.
        Wait(done => UnitNetworkController.BuySlot(2, (err, data) => done()));
        Wait(done => UnitNetworkController.BuySlot(3, (err, data) => done()));
        RequestProfile();
        OpenPowerupsTab();
        Click("NewSlot");
        Host.Frame();
        BuySelected();
        Assert.True(ShopTabs.Current.IsIapScreenVisible());
        Assert.Empty(RequestProfile().Powerups);
        Host.Frames(3);
        Assert.Equal(new[] { "CoinsPack1", "CoinsPack2", "CoinsPack3", "CoinsPack4" }, Items("IapsGrid"));
        Assert.Equal("1000", Find("Preview/CoinGains").GetComponent<UILabel>().text);

        bool started = false, cancelled = false;
        IapManager.Instance.OnPurchaseStarted += item => started = true;
        IapManager.Instance.OnPurchaseFailed += item => cancelled = true;
        // The server connection is down while the purchase runs. The test waits for the failure
        // event and the reconnection together, and afterwards coins stay at 50 with no virtual
        // currency left in the store.
        Click("BuyButton");
        Assert.False(NetworkManager.Instance.IsConnected);
        Assert.True(Host.RunUntil(() => cancelled && NetworkManager.Instance.IsConnected, 10f));
        Assert.True(started);
        Assert.Equal(50, RequestProfile().Coins);
        Assert.Equal(0, IapItemsStore.GetVirtualCurrencyBalance());
    }

    [Fact]
    public void PaidCoinPackReachesTheServerThroughIapManager()
    {
        LogInAsNewPlayer();
        IapManager.Instance.Touch();
        Load("Shop");
        ShopScenes.Shop();
        Host.Frame();
        Click("CoinsButton");
        Host.Frames(3);
        Assert.Equal("1000", Find("Preview/CoinGains").GetComponent<UILabel>().text);

        // PayNextPurchase makes the store complete the next purchase of that pack. Its 1000 coins
        // on top of the new player's 800 give 1800, both on the label and on the server.
        StoreInventory.PayNextPurchase("coins_pack_1");
        Click("BuyButton");
        Assert.True(Host.RunUntil(() => PlayerProfile.Current.Coins == 1800, 10f));
        Assert.Equal("1800", Find("Coins").GetComponent<UILabel>().text);
        Assert.Equal(0, IapItemsStore.GetVirtualCurrencyBalance());
        Assert.Equal(1800, RequestProfile().Coins);
    }
}
