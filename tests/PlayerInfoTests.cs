/*
 * Tests the player info screen: nickname changes, buying characters with coins or in the store,
 * the unlock dialog, restoring purchases, and leaving the screen after the connection drops.
 * OpenScreen loads the scene and waits until it is ready. SwipeToLayla drags the carousel one step
 * and taps the lock to open the unlock dialog. Profile values are checked on PlayerProfile.Current
 * and on a fresh profile requested from the server.
 */
using Common;
using LeopotamGroup.Network;
using PlayerInfo;
using Player;
using Shop;
using Soomla.Store;
using TiledObjects.MovingObjects;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static ShopScenes;

public class PlayerInfoTests : ScreenTestHost
{
    PlayerInfoManager OpenScreen()
    {
        Load("PlayerInfo");
        PlayerInfoManager screen = ShopScenes.PlayerInfo();
        // The wait needs a character shown, the UI unlocked and no network messages pending, so
        // the screen's loading requests are answered before the test taps anything.
        Assert.True(Host.RunUntil(() => screen.CharacterFrame.CharacterData != null && !Globals.Instance.UILocked && !NetworkManager.Instance.HasMessages, 10f));
        return screen;
    }

    UIFrame SwipeToLayla(PlayerInfoManager screen)
    {
        // A 100 px drag to the left moves the carousel from AJ to Layla, who is locked for a new
        // account.
        Find("SwipeArea").SendMessage("OnDrag", new Vector2(-100f, 0f));
        Host.Seconds(0.5f);
        Assert.Equal("Layla", screen.CharacterFrame.CharacterData.Name);
        Assert.True(screen.CharacterFrame.IsLocked);
        Click("CharacterFrame/Lock");
        return screen.CharacterFrame;
    }

    [Fact]
    public void NicknameIsChangedButAnEmptyOrTakenOneOrOneWithoutConnectionIsRefused()
    {
        LogInAsNewPlayer();
        Wait(done => UnitNetworkController.ChangeNickName("Bob", (err, data) => done()));
        // The first account has taken "Bob" before the second new account logs in, so "Bob" is
        // taken for this test. A new account has 800 coins.
        string login = LogInAsNewPlayer();
        Assert.Equal(800, PlayerProfile.Current.Coins);
        PlayerInfoManager screen = OpenScreen();
        Assert.Equal(login, screen.NickNameField.value);

        screen.NickNameField.value = "";
        screen.NickNameField.Submit();
        // An empty name is refused on the spot: the field's shake tween runs and no question
        // dialog opens.
        Assert.True(screen.NickNameField.GetComponent<TweenPosition>().enabled);
        Assert.Null(Find("QuestionDialog1"));

        screen.NickNameField.value = "Bob";
        screen.NickNameField.Submit();
        Click("QuestionDialog1/YesButton");
        Assert.True(Host.RunUntil(() => Find("ErrorDialog1") != null, 10f));
        Assert.Equal("Nickname already taken.", Find("ErrorDialog1/DialogText").GetComponent<UILabel>().text);
        Click("ErrorDialog1/Close");

        screen.NickNameField.value = "Digger!";
        // The "!" is dropped as it is typed.
        Assert.Equal("Digger", screen.NickNameField.value);
        screen.NickNameField.Submit();
        Click("RenameButton");
        Click("QuestionDialog1/YesButton");
        Assert.True(Host.RunUntil(() => NetworkManager.Instance.IsConnected && !NetworkManager.Instance.HasMessages, 10f));
        // After this rename and its confirmation, the display name is still the login once the
        // connection is idle.
        Assert.Equal(login, Credentials.Instance.DisplayName);

        screen.NickNameField.Submit();
        Assert.Equal("Change your nickname to Digger?", Find("QuestionDialog1/DialogText").GetComponent<UILabel>().text);
        Click("QuestionDialog1/YesButton");
        Assert.True(Host.RunUntil(() => Credentials.Instance.DisplayName == "Digger", 10f));
        Assert.Equal("Digger", RequestProfile().Nickname);

        screen.NickNameField.value = "Sam";
        screen.NickNameField.Submit();
        // The connection drops between the question and its answer: the name stays "Digger", and
        // the error dialog shows DisconnectedError.
        NetworkManager.Instance.Disconnect();
        Click("QuestionDialog1/YesButton");
        Assert.Equal("Digger", Credentials.Instance.DisplayName);
        Assert.Equal(NetworkManager.DisconnectedError, Find("ErrorDialog1/DialogText").GetComponent<UILabel>().text);
    }

    [Fact]
    public void CharacterIsBoughtWithCoinsAndBecomesActiveAndTheCarouselAnswersAgain()
    {
        LogInAsNewPlayer();
        // 800 coins plus 1500 makes 2300; Layla costs 2000, which leaves the 300 checked below.
        Wait(done => UnitNetworkController.AddCoins(1500, (err, data) => done()));
        RequestProfile();
        PlayerInfoManager screen = OpenScreen();
        Assert.Equal("AJ", screen.CharacterFrame.CharacterData.Name);
        Assert.False(screen.CharacterFrame.IsLocked);

        SwipeToLayla(screen);
        Assert.Equal("2000", Find("UnlockDialog/CoinsUnlock/Price").GetComponent<UILabel>().text);
        Click("UnlockDialog/CoinsUnlock");
        Assert.True(Host.RunUntil(() => !screen.CharacterFrame.IsLocked, 10f));

        foreach (PlayerProfile profile in new[] { PlayerProfile.Current, RequestProfile() })
        {
            Assert.Equal(300, profile.Coins);
            Assert.Equal(new[] { 0, 1 }, profile.Units);
            Assert.Equal(1, profile.ActiveUnit);
        }
        // After the purchase, the carousel still answers a drag and moves on to Dwayne.
        screen.OnCharacterTapped(1);
        Find("SwipeArea").SendMessage("OnDrag", new Vector2(-100f, 0f));
        Host.Seconds(0.5f);
        Assert.Equal("Dwayne", screen.CharacterFrame.CharacterData.Name);
    }

    [Fact]
    public void CharacterPaidInTheStoreAfterARenamePaidThereIsAddedOnce()
    {
        LogInAsNewPlayer();
        PlayerInfoManager screen = OpenScreen();
        StoreInventory.PayNextPurchase("change_nickname");
        Click("RenameButton");
        Click("QuestionDialog1/YesButton");
        Assert.True(Host.RunUntil(() => screen.NickNameField.GetComponent<BoxCollider>().enabled, 10f));
        // The rename paid in the store grants one chance, as the server profile shows.
        Assert.Equal(1, RequestProfile().Chances);

        SwipeToLayla(screen);
        StoreInventory.PayNextPurchase("unlock_layla");
        Click("UnlockDialog/UsdUnlock");
        Assert.True(Host.RunUntil(() => !screen.CharacterFrame.IsLocked, 10f));
        // The character paid in the store appears once in Units, not twice.
        Assert.Equal(new[] { 0, 1 }, PlayerProfile.Current.Units);
    }

    [Fact]
    public void CharacterStaysLockedWithoutEnoughCoins()
    {
        LogInAsNewPlayer();
        PlayerInfoManager screen = OpenScreen();
        SwipeToLayla(screen);
        // With 800 coins against a price of 2000, the coin button is disabled. Clicking it changes
        // nothing, on the screen or on the server.
        Assert.False(Find("UnlockDialog/CoinsUnlock").GetComponent<UIButton>().isEnabled);

        Click("UnlockDialog/CoinsUnlock");
        Host.Seconds(1f);
        Assert.True(screen.CharacterFrame.IsLocked);
        Assert.True(Find("UnlockDialog").activeSelf);
        Assert.Equal(800, RequestProfile().Coins);
        Assert.Equal(new[] { 0 }, PlayerProfile.Current.Units);
    }

    [Fact]
    public void TheUnlockDialogOpensAgainAfterItWasClosedAndTakesCoinsOnceThereAreEnough()
    {
        LogInAsNewPlayer();
        PlayerInfoManager screen = OpenScreen();
        SwipeToLayla(screen);
        Click("UnlockDialog/Close");
        Wait(done => UnitNetworkController.AddCoins(1500, (err, data) => done()));
        RequestProfile();
        Host.Seconds(1f);
        // Tapping the lock again reopens the closed dialog, now with enough coins for the
        // purchase.
        Click("CharacterFrame/Lock");
        Assert.True(Find("UnlockDialog").activeSelf);
        Assert.Equal("2000", Find("UnlockDialog/CoinsUnlock/Price").GetComponent<UILabel>().text);
        Click("UnlockDialog/CoinsUnlock");
        Assert.True(Host.RunUntil(() => !screen.CharacterFrame.IsLocked, 10f));
    }

    [Fact]
    public void RestoreOfPurchasesEndsFalseWithAnErrorAndTheConnectionBack()
    {
        LogInAsNewPlayer();
        OpenScreen();
        // The value starts as null, so it stays null if the restore never ends and Assert.False
        // then fails.
        bool? restored = null;
        IapManager.Instance.OnRestoreTransactionsEnded += result => restored = result;

        Click("RestorePurchasesButton");
        Click("RestorePurchasesDialog/YesButton");
        Assert.True(Host.RunUntil(() => Find("ErrorDialog1") != null, 10f));
        Assert.False(restored);
        Assert.Equal("Your purchases could not be restored.", Find("ErrorDialog1/DialogText").GetComponent<UILabel>().text);
        // After the failed restore, the connection is open again.
        Assert.True(NetworkManager.Instance.IsConnected);
    }

    [Fact]
    public void TheScreenLeftForALostConnectionNoLongerTakesTheShopBackToTheMainMenu()
    {
        LogInAsNewPlayer();
        OpenScreen();
        NetworkManager.Instance.Disconnect();
        // Losing the connection takes the info screen back to the main menu.
        Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu", 10f));

        LogInAsNewPlayer();
        Load("Shop");
        ShopScenes.Shop();
        Host.Frame();
        Click("CoinsButton");
        Host.Frames(3);
        bool cancelled = false;
        IapManager.Instance.OnPurchaseFailed += item => cancelled = true;
        Click("BuyButton");
        // A purchase failure in the shop, after the info screen has been left this way, keeps the
        // Shop scene active.
        Assert.True(Host.RunUntil(() => cancelled, 10f));
        Assert.Equal("Shop", SceneManager.GetActiveScene().name);
    }
}
