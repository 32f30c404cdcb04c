/*
 * Drives the profile, character, shop and leaderboard screens against the server at the given
 * entry point, and prints what each step shows. Run starts on the main menu and feeds the profile
 * with a match's power-up use and coins. It then quits and starts again to read the profile back,
 * and walks the player-info, shop and leaderboard screens in that order. Each screen is loaded and
 * built with ShopScenes, then worked through its Find and Click, which are imported statically.
 * Host waits sit between steps until the expected state shows.
 */
using System;
using System.Linq;
using Common;
using Data;
using Leaderboard;
using LeopotamGroup.Network;
using PlayerInfo;
using Player;
using Shop;
using TiledObjects.MovingObjects;
using UI.Shop;
using UnityEngine;
using Universal.FX;
using static ShopScenes;

// The host's part for the screens the server backs: the player-info screen with its characters, the shop of power-ups and coins,
// the leaderboard; the scenes' objects, clicks, frames, and what the game does with them.
static class ShopPart
{
    public static void Run(string entryPoint)
    {
        Console.WriteLine("== Player profile, characters, shop, leaderboard");
        // Prefabs are registered before the main menu is built, and the second start below keeps
        // the same order.
        ShopScenes.RegisterPrefabs();
        StartOnMainMenu(entryPoint);
        Console.WriteLine("profile of " + Credentials.Instance.DisplayName + ": " + Profile());

        // What a match leaves behind, through the game's own calls: the five power-ups used, coins found in vases.
        foreach (Item powerup in ItemsCollection.Powerups)
            Wait(done => UnitNetworkController.ConsumePowerup(powerup.ID_INT, (err, owned, equipped) => done()));
        UnitNetworkController.EarnCoins(1700);
        // Waits for the earned coins to reach the current profile before quitting.
        Host.RunUntil(() => PlayerProfile.Current.EarnedCoins > 0);
        Host.Quit();
        // StartOnMainMenu clears the current profile first, so the profile printed next is the one
        // this new start loads.
        ShopScenes.RegisterPrefabs();
        StartOnMainMenu(entryPoint);
        Console.WriteLine("after a match, the next start: " + Profile() + ", earned " + PlayerProfile.Current.EarnedCoins);

        PlayerInfoScreen();
        ShopScreen();
        LeaderboardScreen();
        Host.Quit();
    }

    static void PlayerInfoScreen()
    {
        Console.WriteLine("-- Player info");
        ShopScenes.Load("PlayerInfo");
        PlayerInfoManager screen = ShopScenes.PlayerInfo();
        UIFrame frame = screen.CharacterFrame;
        // Waits until the frame has its character, the UI is unlocked and no network messages are
        // pending, so the printed state has settled.
        Host.RunUntil(() => frame.CharacterData != null && !Globals.Instance.UILocked && !NetworkManager.Instance.HasMessages);
        Console.WriteLine("character in the frame: " + frame.CharacterData.Name + ", locked " + frame.IsLocked + "; active unit " + PlayerProfile.Current.ActiveUnit);

        // The handler is added before the clicks, so the end of the restore is not missed.
        IapManager.Instance.OnRestoreTransactionsEnded += result => Console.WriteLine("restore of purchases ended: " + result);
        Click("RestorePurchasesButton");
        Click("RestorePurchasesDialog/YesButton");
        // The restore is expected to end in ErrorDialog1, and its text is read only once the
        // connection is also up.
        Host.RunUntil(() => Find("ErrorDialog1") != null && NetworkManager.Instance.IsConnected);
        Console.WriteLine("error dialog: " + Find("ErrorDialog1/DialogText").GetComponent<UILabel>().text);
        Click("ErrorDialog1/Close");

        // An empty nickname is rejected: the field's position tween gets enabled
        // (ShopScenes.PlayerInfo starts it disabled) and the display name stays the same.
        screen.NickNameField.value = "";
        screen.NickNameField.Submit();
        Console.WriteLine("empty nickname submitted: field shaken " + screen.NickNameField.GetComponent<TweenPosition>().enabled + ", nickname still " + Credentials.Instance.DisplayName);
        // A non-empty nickname first asks for confirmation in QuestionDialog1; the wait after Yes
        // runs until Credentials shows the new name.
        screen.NickNameField.value = "Digger";
        screen.NickNameField.Submit();
        Console.WriteLine("\"Digger\" submitted: " + Find("QuestionDialog1/DialogText").GetComponent<UILabel>().text);
        Click("QuestionDialog1/YesButton");
        Host.RunUntil(() => Credentials.Instance.DisplayName == "Digger");
        Console.WriteLine("nickname now " + Credentials.Instance.DisplayName);

        // A drag of -100 on x is sent to SwipeArea, the manager's event receiver, and the frame is
        // read again after half a second.
        Find("SwipeArea").SendMessage("OnDrag", new Vector2(-100f, 0f));
        Host.Seconds(0.5f);
        Console.WriteLine("swiped: " + frame.CharacterData.Name + " in the frame, locked " + frame.IsLocked);
        // The lock opens UnlockDialog, whose CoinsUnlock and UsdUnlock options each have a Price
        // label.
        Click("CharacterFrame/Lock");
        Console.WriteLine("unlock dialog: " + Find("UnlockDialog/CoinsUnlock/Price").GetComponent<UILabel>().text + " coins or $" + Find("UnlockDialog/UsdUnlock/Price").GetComponent<UILabel>().text);
        Click("UnlockDialog/CoinsUnlock");
        // After paying with coins, the wait ends once the frame shows the character unlocked.
        Host.RunUntil(() => !frame.IsLocked);
        Console.WriteLine("bought with coins: " + Profile());
        Click("Back");
        Host.Frame();
    }

    static void ShopScreen()
    {
        Console.WriteLine("-- Shop");
        ShopScenes.Load("Shop");
        ShopScenes.Shop();
        // Waits until the profile's earned coins are back to zero, then prints the pocket and
        // coins labels.
        Host.RunUntil(() => PlayerProfile.Current.EarnedCoins == 0);
        Console.WriteLine("pocket: " + UnityEngine.Object.FindObjectOfType<PocketViewer>().EarnedCoins.text + ", coins " + Find("Coins").GetComponent<UILabel>().text);
        Click("PowerupsButton");
        Host.Frame();
        Console.WriteLine("power-ups tab: " + Items("PlayerProfileGrid") + "; preview: " + Find("Preview/Description").GetComponent<UILabel>().text);

        // Tapping NewSlot shows PowerupsGrid, the power-ups to buy, with the preview's description
        // and price.
        Click("NewSlot");
        Host.Frame();
        Console.WriteLine("empty slot tapped, to buy: " + Items("PowerupsGrid") + "; preview: " + Find("Preview/Description").GetComponent<UILabel>().text + " for " + Find("Preview/Price").GetComponent<UILabel>().text);
        Click("BuyButton");
        // The buy is done once the profile has an equipped power-up; one more frame lets the grid
        // redraw.
        Host.RunUntil(() => PlayerProfile.Current.EquippedPowerups.Count > 0);
        Host.Frame();
        Console.WriteLine("bought and equipped: " + Profile() + "; power-ups tab: " + Items("PlayerProfileGrid"));

        // The button is the viewer's instance of the BuySlotButton prefab, which Unity names with
        // "(Clone)".
        Click("BuySlotButton(Clone)");
        Console.WriteLine("slot dialog: " + Find("BuySlotDialog/Hint").GetComponent<UILabel>().text);
        Host.Seconds(0.2f);
        Click("BuySlotDialog/YesButton");
        // Waits until the profile counts two new slots.
        Host.RunUntil(() => PlayerProfile.Current.NewSlots == 2);
        Console.WriteLine("slot bought: " + Profile() + "; power-ups tab: " + Items("PlayerProfileGrid"));

        // Two clicks, because the first only selects the slot and the second acts on it.
        Click("NewSlot");
        Click("NewSlot");
        Host.Frame();
        Console.WriteLine("empty slot tapped, to buy: " + Items("PowerupsGrid") + "; preview: " + Find("Preview/Price").GetComponent<UILabel>().text);
        Click("BuyButton");
        // With too few coins, the buy opens the coins tab instead; three frames let IapsGrid fill
        // before the preview is read.
        Host.RunUntil(() => Find("IapsViewer") != null);
        Host.Frames(3);
        Console.WriteLine("not enough coins: coins tab shown, packs " + Items("IapsGrid") + "; preview: " + Find("Preview/CoinGains").GetComponent<UILabel>().text + " for " + Find("Preview/Price").GetComponent<UILabel>().text);

        // Set by the failure handler, and the wait below ends on it.
        bool cancelled = false;
        IapManager.Instance.OnPurchaseStarted += item => Console.WriteLine("purchase of " + item.ItemId + " started, connected " + NetworkManager.Instance.IsConnected);
        IapManager.Instance.OnPurchaseFailed += item => cancelled = true;
        Click("BuyButton");
        Host.RunUntil(() => cancelled);
        Console.WriteLine("purchase cancelled: connected " + NetworkManager.Instance.IsConnected + ", " + Profile());
    }

    static void LeaderboardScreen()
    {
        Console.WriteLine("-- Leaderboard");
        ShopScenes.Load("Leaderboard");
        Controller controller = ShopScenes.Leaderboard();
        Transform rows = controller.TopTenNonPrizePopulator.ScoresViewer.transform;
        // Rows are read only once the scores grid has children and the first child's name starts
        // with "00".
        Host.RunUntil(() => rows.childCount > 0 && rows.GetChild(0).name.StartsWith("00"));
        Console.WriteLine("global: " + Rows(rows));
        Click("CountryButton");
        // The wait is for the UI to unlock, then three frames let the rows rebuild.
        Host.RunUntil(() => !Globals.Instance.UILocked);
        Host.Frames(3);
        Console.WriteLine("country: " + Rows(rows));
        Click("BackButton");
        Host.Frame();
        Console.WriteLine("back: scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    static string Rows(Transform rows)
    {
        // One entry per row in child order, as "rank. name score", with wins, loses and pieces
        // added only while the row's statistics are shown, e.g. "1. Digger 500 (wins 3, loses 1,
        // pieces 2)". Rows on inactive objects are skipped.
        return string.Join(", ", rows.GetComponentsInChildren<UserScoreVisualItem>().Select(row =>
            row.RankText.text + ". " + row.UserName.text + " " + row.Score.text + (row.StatisticsRoot.gameObject.activeSelf ? " (wins " + row.NoWins.text + ", loses " + row.NoLoses.text + ", pieces " + row.NoArtefactsPieces.text + ")" : "")));
    }

    static string Items(string grid)
    {
        // Lists the names of the grid's direct children in order, joined by spaces; deeper
        // descendants are not listed.
        return string.Join(" ", Find(grid).transform.Cast<Transform>().Select(t => t.name));
    }

    static string Profile()
    {
        PlayerProfile p = PlayerProfile.Current;
        return "coins " + p.Coins + ", power-ups [" + string.Join(",", p.Powerups) + "] equipped [" + string.Join(",", p.EquippedPowerups) + "], slots " + p.NewSlots
            + ", characters [" + string.Join(",", p.Units) + "] active " + p.ActiveUnit;
    }

    static void Wait(Action<Action> call)
    {
        bool done = false;
        // The callback only sets the flag, and Host runs until the flag is set.
        call(() => done = true);
        Host.RunUntil(() => done);
    }
}
