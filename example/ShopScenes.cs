/*
 * Builds in code the objects of the shop, player-info, leaderboard and main-menu scenes. It also
 * registers with Host the prefabs their code instantiates, each holding only the named children
 * and components that code looks up. Each screen builder makes an inactive root with Root, adds
 * children with Child, and wires the components' fields. Only then does it activate the root. Load
 * must run before a builder so the objects land in the new scene, and RegisterPrefabs must run
 * before any screen shows a dialog. Find and Click are the path lookups ShopPart uses to read
 * labels and press buttons.
 */
using System;
using Leaderboard;
using LeopotamGroup.Network;
using MainScreen;
using NGUIExtensions;
using PlayerInfo;
using UI.Shop;
using UnityEngine;
using UnityEngine.SceneManagement;
using Universal.Animation;
using Universal.FX;
using Universal.NGUI;
using WrappingManagement;

// What the shop, player-info and leaderboard scenes hold and the prefabs their code loads: just the children and components the code looks up.
// The tests build their scenes with it too.
static class ShopScenes
{
    public static void RegisterPrefabs()
    {
        // The loading indicator is registered under the same name as its prefab, as every prefab
        // here is.
        GameObject loading = Host.NewPrefab("LoadingIndicator");
        loading.AddComponent<UISprite>();
        loading.AddComponent<LoadingIndicator>();
        Host.Register("LoadingIndicator", loading);

        // RegisterDialog returns the prefab, so dialogs that need more than text and buttons get
        // their extra children afterwards.
        GameObject buySlot = RegisterDialog("BuySlotDialog", "YesButton", "NoButton");
        Child(buySlot, "Hint", typeof(UILabel));
        GameObject unlock = RegisterDialog("UnlockDialog", "CoinsUnlock", "UsdUnlock", "Close");
        // The coins option also gets a BoxCollider, and each option gets its own Price label,
        // which ShopPart reads as the coin and dollar prices.
        unlock.transform.Find("CoinsUnlock").gameObject.AddComponent<BoxCollider>();
        Child(unlock.transform.Find("CoinsUnlock").gameObject, "Price", typeof(UILabel));
        Child(unlock.transform.Find("UsdUnlock").gameObject, "Price", typeof(UILabel));
        RegisterDialog("QuestionDialog1", "YesButton", "NoButton");
        RegisterDialog("RestorePurchasesDialog", "YesButton", "NoButton");
        RegisterDialog("ErrorDialog1", "Close");
        RegisterDialog("SuccessDialog1", "Close");
    }

    // Loads the scene by name, as the game's buttons do, for the objects built next.
    public static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        // SceneManager.LoadScene finishes on the next frame. Running that frame first keeps
        // objects built afterwards out of the old scene, which is unloaded with everything in it.
        Host.Frame();
    }

    // An object by name, or a child by its path from an object named first.
    public static GameObject Find(string path)
    {
        // The split keeps at most two parts, so "UnlockDialog/CoinsUnlock/Price" gives
        // "UnlockDialog" and "CoinsUnlock/Price". GameObject.Find only finds active objects, and
        // Transform.Find then follows the rest of the path below it.
        string[] names = path.Split(new[] { '/' }, 2);
        GameObject go = GameObject.Find(names[0]);
        // A missing first object returns null, while a missing child path throws, because
        // Transform.Find returns null there.
        return go == null || names.Length == 1 ? go : go.transform.Find(names[1]).gameObject;
    }

    public static void Click(string path)
    {
        // SendMessage calls OnClick on every component of the object that defines it.
        Find(path).SendMessage("OnClick");
    }

    // The MainMenu scene: its controller on the scene's object, and the dialogs it shows.
    public static MainMenuController MainMenu()
    {
        // The main menu's dialogs are registered anew on each call, before its controller is
        // created.
        RegisterDialog("ConnectionProblemDialog", "YesButton", "NoButton");
        RegisterDialog("RateUsDialog", "YesButton", "NoButton", "LaterButton");
        GameObject ticket = RegisterDialog("GrabTicketDialog", "YesButton", "NoButton");
        // GrabTicketDialog nests a Label under StartsGo and another under EndsGo.
        Child(Child(ticket, "StartsGo"), "Label", typeof(UILabel));
        Child(Child(ticket, "EndsGo"), "Label", typeof(UILabel));
        RegisterDialog("ErrorDialog2", "Close");
        RegisterDialog("SuccessDialog2", "Close");
        return new GameObject("MainMenu").AddComponent<MainMenuController>();
    }

    // A start on the MainMenu scene, until its log-in has fetched the profile and checked the competition.
    public static bool StartOnMainMenu(string entryPoint)
    {
        // The entry point is set before the controller exists. The profile is cleared so the wait
        // ends only on the profile this start loads, with a 10-second limit; RunUntil's result is
        // returned.
        NetworkManager.Instance.EntryPointAddress = entryPoint;
        PlayerProfile.Current = null;
        MainMenu();
        return Host.RunUntil(() => PlayerProfile.Current != null && !NetworkManager.Instance.HasMessages, 10f);
    }

    public static GameObject Shop()
    {
        // The shop's UIRoot stays inactive until every reference below is set.
        GameObject ui = Root("UIRoot", typeof(UIRoot));
        PreviewItem preview = Preview(ui);
        Child(ui, "BackButton", typeof(BackButton));
        // ShopPart reads the coins through the UILabel on this object.
        Child(ui, "Coins", typeof(UILabel), typeof(CoinsButton));

        GameObject buttons = Child(ui, "ShopScreenButtons", typeof(ShopScreenButtons));
        // One toggle per tab, as children of ShopScreenButtons in this order.
        foreach (string tab in new[] { "ArtefactsButton", "PowerupsButton", "CoinsButton" })
            Child(buttons, tab, typeof(UIToggle), typeof(ShopScreenButton));

        GameObject tabs = Child(ui, "ShopTabs", typeof(ShopTabs));
        GameObject powerups = Child(tabs, "PowerupsViewer");
        // Each tab viewer starts inactive, and ShopPart reads a grid only after its tab is shown.
        powerups.SetActive(false);
        GameObject scroller = Child(powerups, "PowerupsScroller", typeof(UIPanel), typeof(UIScrollView));
        Child(scroller, "PlayerProfileGrid", typeof(UIGrid));
        // PowerupsGrid starts inactive beside PlayerProfileGrid; ShopPart lists it only after
        // tapping NewSlot.
        Child(scroller, "PowerupsGrid", typeof(UIGrid), typeof(PowerupsGrid)).SetActive(false);
        PowerupsViewer viewer = powerups.AddComponent<PowerupsViewer>();
        viewer.PlayerProfileVisualItemPrefab = PlayerProfileItemPrefab();
        viewer.PowerupVisualItemPrefab = PowerupItemPrefab();
        // BuySlotButton is a bare UIButton prefab, and ShopPart clicks its instance as
        // "BuySlotButton(Clone)".
        viewer.BuySlotButtonPrefab = Host.NewPrefab("BuySlotButton").AddComponent<UIButton>();
        viewer.Previewer = preview;

        GameObject artefacts = Child(tabs, "ArtefactsViewer");
        artefacts.SetActive(false);
        foreach (Data.Item artefact in Data.ItemsCollection.Artefacts)
            Child(artefacts, artefact.Name, typeof(UILabel));
        artefacts.AddComponent<ArtefactsViewer>();

        GameObject iaps = Child(tabs, "IapsViewer");
        iaps.SetActive(false);
        Child(Child(iaps, "IapsScroller", typeof(UIScrollView)), "IapsGrid", typeof(UIGrid), typeof(IapsGrid));
        // The coin packs reuse the power-up item prefab.
        iaps.AddComponent<IapsViewer>().IapVisualItemPrefab = viewer.PowerupVisualItemPrefab;

        ShopController controller = Child(ui, "ShopController").AddComponent<ShopController>();
        controller.PocketViewer = Child(ui, "Pocket").AddComponent<PocketViewer>();
        controller.PocketViewer.EarnedCoins = Child(controller.PocketViewer.gameObject, "EarnedCoins", typeof(UILabel)).GetComponent<UILabel>();
        // The EarnedCoins label starts inactive inside the pocket.
        controller.PocketViewer.EarnedCoins.gameObject.SetActive(false);
        controller.ShopScreenButtons = buttons.GetComponent<ShopScreenButtons>();
        controller.ShopTabs = tabs.GetComponent<ShopTabs>();
        // Activated last, so the components' Awake runs with every field already set.
        ui.SetActive(true);
        return ui;
    }

    public static PlayerInfoManager PlayerInfo()
    {
        GameObject root = Root("PlayerInfo");
        Child(root, "WrappingManager").AddComponent<WrappingManager>().Width = 9f;
        GameObject characters = Child(root, "Characters");
        string[] names = { "AJ", "Layla", "Dwayne" };
        for (int i = 0; i < names.Length; i++)
        {
            GameObject character = Child(characters, names[i]);
            // Worked: i 0 gives x 0 and scale 1, i 1 gives x 3 and scale 0.7, and i 2 gives x -3
            // and scale 0.7. So AJ sits in the centre, Layla on the right and Dwayne on the left.
            character.transform.localPosition = new Vector3(i == 2 ? -3f : 3f * i, 0f, 0f);
            character.transform.localScale = Vector3.one * (i == 0 ? 1f : 0.7f);
            // Each character holds only a Model child with a SkinnedMeshRenderer.
            Child(character, "Model", typeof(SkinnedMeshRenderer));
        }

        GameObject frame = Child(root, "CharacterFrame", typeof(UIWidget));
        // The frame's height of 400 equals the CharacterFrameOriginalHeight set below, and the two
        // are kept the same.
        frame.GetComponent<UIWidget>().height = 400;
        UIFrame characterFrame = frame.AddComponent<UIFrame>();
        characterFrame.PreviewButton = Child(frame, "PreviewButton", typeof(UIButton)).GetComponent<UIButton>();
        characterFrame.Lock = Child(frame, "Lock", typeof(UIButton)).GetComponent<UIButton>();

        PlayerInfoManager manager = Child(root, "PlayerInfoManager").AddComponent<PlayerInfoManager>();
        manager.CharacterFrame = characterFrame;
        manager.CharactersRoot = characters.transform;
        manager.CharacterFrameOriginalHeight = 400;
        // SwipeArea is the object ShopPart sends its OnDrag swipe to.
        manager.UIEventReceiver = Child(root, "SwipeArea");
        manager.RenameButton = Child(root, "RenameButton", typeof(UIButton)).GetComponent<UIButton>();
        manager.RestorePurchasesButton = Child(root, "RestorePurchasesButton", typeof(UIButton)).GetComponent<UIButton>();
        manager.BackButton = Child(root, "Back", typeof(UIButton)).GetComponent<UIButton>();
        manager.FacebookButton = Child(root, "FacebookButton", typeof(UIButton)).GetComponent<UIButton>();
        manager.NickNameField = Child(root, "NickName", typeof(UIInput), typeof(BoxCollider), typeof(TweenPosition)).GetComponent<UIInput>();
        // The tween starts disabled, so ShopPart can read its enabled flag as the sign that an
        // empty nickname was rejected.
        manager.NickNameField.GetComponent<TweenPosition>().enabled = false;
        root.SetActive(true);
        return manager;
    }

    public static Controller Leaderboard()
    {
        GameObject root = Root("Leaderboard");
        Child(root, "BackButton", typeof(BackButton));
        Controller controller = Child(root, "Controller").AddComponent<Controller>();
        // Both top-ten windows come from the same builder. The prize window is hidden, and
        // ShopPart reads its rows from the other one.
        controller.TopTenNonPrizePopulator = TopTen(root, "TopTen");
        controller.TopTenPrizePopulator = TopTen(root, "PrizeTopTen");
        controller.TopTenPrizePopulator.gameObject.SetActive(false);
        controller.GlobalButton = Child(root, "GlobalButton", typeof(UISprite), typeof(UIEventTrigger)).GetComponent<UIEventTrigger>();
        controller.CountryButton = Child(root, "CountryButton", typeof(UISprite), typeof(UIEventTrigger)).GetComponent<UIEventTrigger>();
        controller.CityButton = Child(root, "CityButton", typeof(UISprite), typeof(UIEventTrigger)).GetComponent<UIEventTrigger>();
        // Both row prefab fields get the same registered UserScoreVisualItem.
        controller.UserScoreVisualItemPrefab = controller.UserScoreVisualItemPrefabAr = UserScorePrefab();
        GameObject prize = Child(root, "PrizeViewer", typeof(UILabel));
        prize.SetActive(false);
        controller.PrizeViewer = prize.AddComponent<PrizeViewer>();
        // A single label serves as both the remaining time and the title.
        controller.PrizeViewer.RemainingTime = controller.PrizeViewer.Title = prize.GetComponent<UILabel>();
        root.SetActive(true);
        return controller;
    }

    static TopTenPopulator TopTen(GameObject root, string name)
    {
        GameObject window = Child(root, name, typeof(UISprite), typeof(UIWidgetContainer), typeof(UIPanel));
        TopTenPopulator populator = window.AddComponent<TopTenPopulator>();
        populator.Panel = window.GetComponent<UIPanel>();
        populator.Scroller = Child(window, "Scroller", typeof(UIScrollView)).GetComponent<UIScrollView>();
        GameObject scores = Child(window, "Scores", typeof(UIGrid), typeof(GridExtensions), typeof(UserScoresViewer));
        // One item per line, so the rows stack in a single column.
        scores.GetComponent<UIGrid>().maxPerLine = 1;
        populator.ScoresViewer = scores.GetComponent<UserScoresViewer>();
        return populator;
    }

    static PreviewItem Preview(GameObject ui)
    {
        GameObject go = Child(ui, "Preview");
        PreviewItem preview = go.AddComponent<PreviewItem>();
        // The Description field holds the UILocalizeRtlSupport component, while ShopPart reads the
        // UILabel on the same object.
        preview.Description = Child(go, "Description", typeof(UILabel), typeof(UILocalizeRtlSupport)).GetComponent<UILocalizeRtlSupport>();
        preview.Icon = Child(go, "Icon", typeof(UISprite)).GetComponent<UISprite>();
        preview.Price = Child(go, "Price", typeof(UILabel)).GetComponent<UILabel>();
        preview.BuyButton = Child(go, "BuyButton", typeof(UIButton)).GetComponent<UIButton>();
        preview.CoinGains = Child(go, "CoinGains", typeof(UILabel)).GetComponent<UILabel>();
        preview.PriceCoin = Child(go, "PriceCoin", typeof(UISprite)).GetComponent<UISprite>();
        preview.PlayVideoButton = Child(go, "PlayVideoButton", typeof(UIButton)).GetComponent<UIButton>();
        return preview;
    }

    // The item reacts to a click before its toggle does: a first click selects the slot, a click on the selected slot acts.
    static PlayerProfileVisualItem PlayerProfileItemPrefab()
    {
        GameObject prefab = Host.NewPrefab("PlayerProfileVisualItem");
        prefab.AddComponent<UISprite>();
        PlayerProfileVisualItem item = prefab.AddComponent<PlayerProfileVisualItem>();
        // PlayerProfileVisualItem is added before UIToggle, as the comment above requires.
        prefab.AddComponent<UIToggle>();
        item.PowerupIcon = Child(prefab, "Icon", typeof(UISprite)).GetComponent<UISprite>();
        item.EquipStatus = Child(prefab, "EquipStatus", typeof(UISprite)).GetComponent<UISprite>();
        Child(prefab, "Name", typeof(UILabel), typeof(UILocalizeRtlSupport));
        Host.Register("PlayerProfileVisualItem", prefab);
        return item;
    }

    static PowerupVisualItem PowerupItemPrefab()
    {
        GameObject prefab = Host.NewPrefab("PowerupVisualItem");
        prefab.AddComponent<UISprite>();
        prefab.AddComponent<UIToggle>();
        PowerupVisualItem item = prefab.AddComponent<PowerupVisualItem>();
        // Unlike the profile item, the power-up item also centres itself on click through
        // UICenterOnClick.
        prefab.AddComponent<UICenterOnClick>();
        item.PowerupIcon = Child(prefab, "Icon", typeof(UISprite)).GetComponent<UISprite>();
        Child(prefab, "Name", typeof(UILabel), typeof(UILocalizeRtlSupport));
        Host.Register("PowerupVisualItem", prefab);
        return item;
    }

    static UserScoreVisualItem UserScorePrefab()
    {
        GameObject prefab = Host.NewPrefab("UserScoreVisualItem");
        prefab.AddComponent<UIToggle>();
        UserScoreVisualItem item = prefab.AddComponent<UserScoreVisualItem>();
        item.RankIcon = Child(prefab, "RankIcon", typeof(UISprite)).GetComponent<UISprite>();
        item.RankText = Child(prefab, "Rank", typeof(UILabel)).GetComponent<UILabel>();
        item.UserName = Child(prefab, "UserName", typeof(UILabel)).GetComponent<UILabel>();
        item.Score = Child(prefab, "Score", typeof(UILabel)).GetComponent<UILabel>();
        GameObject statistics = Child(prefab, "Statistics");
        item.StatisticsRoot = statistics.transform;
        item.NoWins = Child(statistics, "Wins", typeof(UILabel)).GetComponent<UILabel>();
        item.NoLoses = Child(statistics, "Loses", typeof(UILabel)).GetComponent<UILabel>();
        item.NoRetreats = Child(statistics, "Retreats", typeof(UILabel)).GetComponent<UILabel>();
        item.NoArtefactsPieces = Child(statistics, "Pieces", typeof(UILabel)).GetComponent<UILabel>();
        // Statistics start hidden, so ShopPart's Rows prints wins, loses and pieces only for rows
        // that show them; retreats are wired but never printed.
        statistics.SetActive(false);
        // A row is 60 high when deselected and 120 when selected.
        item.DeselectedHeight = 60f;
        item.SelectedHeight = 120f;
        Host.Register("UserScoreVisualItem", prefab);
        return item;
    }

    // A dialog's prefab with just the children the code looks up.
    public static GameObject RegisterDialog(string path, params string[] buttons)
    {
        // The path is also the registered name. Every dialog gets DialogFade, a DialogText label
        // and one UIButton per button name.
        GameObject prefab = Host.NewPrefab(path);
        Child(prefab, "DialogFade", typeof(UISprite));
        Child(prefab, "DialogText", typeof(UILabel), typeof(UILocalizeRtlSupport));
        foreach (string button in buttons)
            Child(prefab, button, typeof(UIButton));
        prefab.AddComponent<PlayAnimationOnTrigger>();
        Host.Register(path, prefab);
        return prefab;
    }

    // Built inactive, so that Awake comes once the scene's references are set, as it does when Unity loads a scene.
    static GameObject Root(string name, params Type[] components)
    {
        var root = new GameObject(name);
        // Deactivated before any component is added.
        root.SetActive(false);
        foreach (Type type in components)
            root.AddComponent(type);
        return root;
    }

    public static GameObject Child(GameObject parent, string name, params Type[] components)
    {
        // The child is parented to the given object, takes the components in the order given, and
        // is returned for further wiring.
        var child = new GameObject(name);
        child.transform.SetParent(parent.transform);
        foreach (Type type in components)
            child.AddComponent(type);
        return child;
    }
}
