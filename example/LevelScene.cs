/*
 * Builds in code the objects a match level's scene holds, and registers with Host every prefab a
 * match creates by name. RegisterPrefabs registers one unit prefab under each character name and
 * every bot name, along with the artefacts, path balls, effects, power-up icons, the TNT and the
 * end-of-match dialog. Build lays the tiles out on named layers through Tiled and Place, adds the
 * props, spawn points, Level, AI grid, Game and path viewer, and ends with BuildUI for the cameras
 * and the match UI. Tap, Click and Clip then drive the built scene from outside: Tap through
 * CenterEvents, Click by an object's name, and Clip through the unit's animator.
 */
using System.Collections.Generic;
using BattleScene;
using Common;
using GamePlay;
using LeopotamGroup.Network;
using LevelBuilder;
using NGUIExtensions;
using TiledObjects;
using TiledObjects.MovingObjects;
using TiledObjects.Props;
using UI.Battle;
using UI.BattleScene;
using UnityEngine;
using Universal.Animation;

// The host's part for a level: the objects a level's scene holds, built with the game's LevelBuilder API, the prefabs a match loads, and the taps Unity would deliver.
// Tiles (x, y, z): a lower floor (y 0, z 0) from x 2 to 13 with a vase at 5, the artefact at 8 and a lever at 13 that brings the platform at 16 over the gap to 17 and 18 (metal);
// a stairs at 1 up to a landing at 0 and a mirrored one at 19 up from 18 to a landing at 20; a ladder at 4 (z 1) up to the upper floor (y 3, z 1) from 3 to 7 with a block at 6;
// a ledge (y 1, z 1) at 9; spawn points at 3 and 12; an empty "Fences" layer.
public static class LevelScene
{
    /// <summary>
    /// The Animator state the unit's model is put in when the prefab is built, and the state Clip
    /// plays when no other is given.
    /// </summary>
    public const string UnitIdle = "Base.Idle.cowboy@idle";
    /// <summary>
    /// Build looks its layers up by these exact names, so a name that Build uses but that is
    /// missing here throws KeyNotFoundException from the dictionary.
    /// </summary>
    public static readonly string[] Layers = { "Platforms", "Ladders", "Stairs", "Props", "Blocks", "Towers", "Fences" };

    public static void RegisterPrefabs()
    {
        // A single GameObject is registered under all twelve names: three characters and three
        // bots in three colours each. Any change made in UnitPrefab therefore reaches every
        // character and bot alike.
        GameObject unit = UnitPrefab();
        foreach (string path in new[] { "Cowboy", "Layla", "Brutal" })
            Host.Register(path, unit);
        // Bot names are the bot name, an underscore and a colour index from 0 to 2; for example,
        // "LaylaBot" with colour 1 gives "LaylaBot_1".
        foreach (string bot in new[] { "AJBot", "LaylaBot", "BrutalBot" })
            for (int color = 0; color < 3; color++)
                Host.Register(bot + "_" + color, unit);
        // Each artefact in the item collection gets its own prefab, built fresh by ArtefactPrefab
        // and registered under the item's name.
        foreach (Data.Item item in Data.ItemsCollection.Artefacts)
            Host.Register(item.Name, ArtefactPrefab(item.Name));

        foreach (string ball in new[] { "GreenBall", "RedBall" })
        {
            // Each path ball gets a PathBall component. Balls in MatchPart counts path balls by
            // these two names.
            GameObject prefab = Host.NewPrefab(ball);
            prefab.AddComponent<PathBall>();
            Host.Register(ball, prefab);
        }
        // These effects are registered as bare prefabs, with no components added.
        foreach (string effect in new[] { "Coin", "SuperPill", "ExplosionWood", "ExplosionBricks" })
            Host.Register(effect, Host.NewPrefab(effect));
        foreach (string icon in new[] { "TNT", "Trampoline", "Slime", "Superpil", "Matches", "Whip", "Jump", "Climb" })
        {
            // The prefab is named after the icon with "PowerUp" appended, so "TNT" becomes
            // "TNTPowerUp", the name MatchPart clicks. UIButton takes the click, and
            // UIDragScrollView lets a drag on the icon scroll the bar.
            GameObject prefab = Host.NewPrefab(icon + "PowerUp");
            prefab.AddComponent<UIButton>();
            prefab.AddComponent<UIDragScrollView>();
            Host.Register("PowerUpsIcons/" + prefab.name, prefab);
        }

        // The planted TNT takes a 0.5 trigger box, a Model child holding a mesh, and a
        // SpinBehaviour that is added switched off.
        GameObject tnt = Host.NewPrefab("TNT");
        Trigger(tnt, 0.5f);
        GameObject model = Child(tnt, "Model");
        Child(model, "Mesh").AddComponent<MeshRenderer>();
        model.AddComponent<SpinBehaviour>().enabled = false;
        tnt.AddComponent<TNT>();
        Host.Register("TNT", tnt);

        GameObject volcano = Host.NewPrefab("CoinVolcano");
        volcano.AddComponent<ParticleSystem>();
        Host.Register("CoinVolcano", volcano);

        // MatchPart finds these children by name through transform.Find. It reads Title's
        // localization key and the OpponentName and MatchScoreValue labels, and it clicks
        // OkButton, so renaming any of them breaks those lookups.
        GameObject dialog = ShopScenes.RegisterDialog("EndOfMatchDialog", "OkButton");
        foreach (string label in new[] { "OpponentName", "ElapsedTime", "MatchScoreValue" })
            Child(dialog, label).AddComponent<UILabel>();
        GameObject title = Child(dialog, "Title");
        title.AddComponent<UILabel>();
        title.AddComponent<UILocalizeRtlSupport>();
        Child(title, "Stars");
        foreach (string root in new[] { "AnkhRoot", "ScarabRoot", "SacredTabletRoot" })
            Child(dialog, root);
    }

    // Unit, PathFinder, the network parts and UnitAnimator on the unit's object; the Animator, in its idle state, and the renderer on a child.
    static GameObject UnitPrefab()
    {
        GameObject unit = Host.NewPrefab("Cowboy");
        BoxCollider box = unit.AddComponent<BoxCollider>();
        // The box is centred 0.5 up and is 1 high, so it spans from 0.5 − 0.5 = 0 at the unit's
        // origin to 1 above it. It is 0.4 wide and deep.
        box.size = new Vector3(0.4f, 1f, 0.4f);
        box.center = new Vector3(0, 0.5f, 0);
        GameObject model = Child(unit, "Model");
        model.AddComponent<Animator>().Play(UnitIdle);
        // The renderer's transform is the Model's own, so this raises the whole Model, Animator
        // included, 0.9 above the unit's origin.
        model.AddComponent<SkinnedMeshRenderer>().transform.localPosition = Vector3.up * 0.9f;
        GameObject hud = Child(unit, "HudPosition");
        // The HUD anchor sits 2 above the origin and is handed to Unit.HudPosition below.
        hud.transform.localPosition = Vector3.up * 2f;
        unit.AddComponent<NetworkObject>().RpcMethods = new[] { "FindPathRPC", "FollowRemotePath", "CheckForSlime", "PlantTNT", "PickupTorch", "EatSuperpil", "PullLever", "SearchVase", "CreateTreasure", "CreateSlime", "Flame", "JumpDown", "CreateTrampoline", "ThrowWhip" };
        unit.AddComponent<AI.PathFinder>();
        unit.AddComponent<UnitNetworkController>();
        UnitAnimator animator = unit.AddComponent<UnitAnimator>();
        // The hands are children of the unit itself, not of Model, so the 0.9 raise of Model does
        // not move them.
        animator.LeftHand = Child(unit, "LeftHand").transform;
        animator.RightHand = Child(unit, "RightHand").transform;
        Unit component = unit.AddComponent<Unit>();
        component.HudPosition = hud.transform;
        component.OffsetFromLadder = 0.3f;
        return unit;
    }

    static GameObject ArtefactPrefab(string name)
    {
        // The artefact takes a 0.6 trigger box and four renderers, Part0 to Part3, under Parts.
        // Its effectRoot starts inactive.
        GameObject artefact = Host.NewPrefab(name);
        Trigger(artefact, 0.6f);
        GameObject parts = Child(artefact, "Parts");
        for (int i = 0; i < 4; i++)
            Child(parts, "Part" + i).AddComponent<MeshRenderer>();
        Child(artefact, "effectRoot").SetActive(false);
        artefact.AddComponent<Artefact>();
        return artefact;
    }

    public static Level Build()
    {
        // The Map is made first because spawn points are attached to it and the AI grid is added
        // to its object further down.
        Map map = new GameObject("Map").AddComponent<Map>();
        var layers = new Dictionary<string, Layer>();
        foreach (string name in Layers)
        {
            // Each name gets a fresh Layer, renamed and stored under that name for the placements
            // below.
            Layer layer = Layer.Instantiate();
            layer.name = name;
            layers[name] = layer;
        }

        // The loop runs over x 2 through 13 inclusive, giving twelve stone tiles.
        for (int x = 2; x <= 13; x++)
            Tiled<TiledObject>(layers["Platforms"], "Platform", Tags.PlatformStone1m1m, x, 0, 0);
        for (int x = 3; x <= 7; x++)
            Tiled<TiledObject>(layers["Platforms"], "Platform", Tags.PlatformWood1m1m, x, 3, 1);
        Tiled<TiledObject>(layers["Platforms"], "Platform", Tags.PlatformStone1m1m, 0, 1, 0);
        Tiled<TiledObject>(layers["Platforms"], "Ledge", Tags.PlatformStone1m1m, 9, 1, 1);
        // The ferry is kept in a variable because the lever below needs its transform as
        // TargetPlatform.
        TiledObject ferry = Tiled<TiledObject>(layers["Platforms"], "Ferry", Tags.PlatformWood1m1m, 16, 0, 0);
        Tiled<TiledObject>(layers["Platforms"], "Platform", Tags.PlatformStone1m1m, 17, 0, 0);
        Tiled<TiledObject>(layers["Platforms"], "Platform", Tags.PlatformMetal1m1m, 18, 0, 0);

        // The ladder is three tiles tall at x 4, z 1: a bottom at y 0, a middle at y 1 and a top
        // at y 2, just under the upper floor at y 3.
        Tiled<TiledObject>(layers["Ladders"], "Ladder", Tags.LadderBottomWood, 4, 0, 1);
        Tiled<TiledObject>(layers["Ladders"], "Ladder", Tags.LadderWood, 4, 1, 1);
        Tiled<TiledObject>(layers["Ladders"], "Ladder", Tags.LadderTopWood, 4, 2, 1);

        Stairs(layers["Stairs"], 1);
        // A scale of −1 on x mirrors the stairs at 19, and its Steps collider with it, so they
        // rise the other way, toward the landing at x 20.
        Stairs(layers["Stairs"], 19).transform.localScale = new Vector3(-1f, 1f, 1f);
        Tiled<TiledObject>(layers["Platforms"], "Platform", Tags.PlatformStone1m1m, 20, 1, 0);

        Tiled<TiledObject>(layers["Blocks"], "Block", Tags.BlockStone, 6, 3, 1);

        GameObject vase = new GameObject("BigVase");
        Child(vase, "Model").AddComponent<MeshRenderer>();
        Trigger(vase, 1f);
        layers["Props"].AddTiledObject(Place(vase.AddComponent<Vase>(), 5, 0, 0));

        // The lever stays inactive while its components and TargetPlatform are set. In Unity,
        // Awake on components added to an inactive object waits until it is activated, so the
        // lever first runs with the ferry already assigned.
        GameObject leverObject = new GameObject("Lever");
        leverObject.SetActive(false);
        Child(leverObject, "leverhandle");
        Trigger(leverObject, 1f);
        Lever lever = leverObject.AddComponent<Lever>();
        lever.TargetPlatform = ferry.transform;
        layers["Props"].AddTiledObject(Place(lever, 13, 0, 0));
        leverObject.SetActive(true);
        // "Untagged" is Unity's default tag.
        Tiled<ArtefactSpawner>(layers["Props"], "ArtefactSpawner", "Untagged", 8, 0, 0);

        // Both spawn points go on the Towers layer at y 0, z 0, at x 3 and x 12.
        map.SpawnPoints = new[] { SpawnPoint(layers["Towers"], 3), SpawnPoint(layers["Towers"], 12) };

        Level level = new GameObject("Level").AddComponent<Level>();
        // This comes after every tile, prop and spawn point exists and before AI.Grid is added to
        // the map; keep that order when adding scene objects.
        Level.PrepareSceneCollidersForAIGrid();
        map.gameObject.AddComponent<AI.Grid>();
        new GameObject("Game").AddComponent<Game>();
        new GameObject("PathViewer").AddComponent<PathViewer>();
        // BuildUI runs last, after the level objects, and Build returns only the Level.
        BuildUI();
        return level;
    }

    static void BuildUI()
    {
        GameObject root = new GameObject("UIRoot");
        root.AddComponent<UIRoot>();
        GameObject uiCamera = Child(root, "UICamera");
        // The UI camera carries both Unity's Camera and NGUI's UICamera; the latter is handed to
        // MatchUIController below.
        uiCamera.AddComponent<Camera>();
        uiCamera.AddComponent<UICamera>();
        Child(root, "CenterEvents").AddComponent<CenterEvents>();
        GameObject back = Child(root, "BackToPlayer");
        back.AddComponent<UISprite>();
        back.AddComponent<UIEventTrigger>();
        GameObject arrowRect = Child(root, "TorchArrowRect");
        arrowRect.AddComponent<UIWidget>();
        Child(arrowRect, "TorchArrow").AddComponent<UISprite>();

        GameObject cameraObject = new GameObject("Main Camera");
        // The tag is what lets Camera.main find this camera; Tap converts world points to screen
        // points through Camera.main.
        cameraObject.tag = Tags.MainCamera;
        cameraObject.transform.position = new Vector3(3.5f, 1.3f, -3.5f);
        Camera camera = cameraObject.AddComponent<Camera>();
        camera.fieldOfView = 80f;
        CameraFollow follow = cameraObject.AddComponent<CameraFollow>();
        // CameraFollow is bounded from (0, 0) to (18, 5), which covers x 0 to 18 of the level's
        // tiles.
        follow.Min = new Vector2(0f, 0f);
        follow.Max = new Vector2(18f, 5f);
        follow.Smooth = new Vector3(5f, 5f, 5f);
        follow.Offset = new Vector3(0f, 0.8f, -4f);

        GameObject ui = Child(root, "MatchUIController");
        // The object is kept inactive while the controller's fields are filled, so its Awake runs
        // with them set, as with the lever in Build.
        ui.SetActive(false);
        MatchUIController controller = ui.AddComponent<MatchUIController>();
        controller.PlayerHud = Child(ui, "PlayerHud").AddComponent<UILabel>();
        controller.EnemyHud = Child(ui, "EnemyHud").AddComponent<UILabel>();
        controller.UiCamera = uiCamera.GetComponent<UICamera>();
        controller.WorldCamera = camera;
        controller.ExitButton = Child(ui, "ExitButton").AddComponent<UIButton>();
        controller.SkipTurnButton = Child(ui, "SkipTurnButton").AddComponent<UIButton>();
        GameObject clock = Child(ui, "Clock");
        Child(clock, "Arrow1");
        Child(clock, "Fill").AddComponent<UISprite>();
        Child(clock, "Text").AddComponent<UILabel>();
        controller.TimeClock = clock.AddComponent<Clock>();
        ui.SetActive(true);

        MatchController match = new GameObject("MatchController").AddComponent<MatchController>();
        // The match controller is given two blank materials.
        match.AvailableMaterials = new List<Material> { new Material(), new Material() };

        Child(root, "PowerUpsButton").AddComponent<UIButton>();
        GameObject bar = Child(root, "PowerUpsBar");
        // Wrapper is the object whose children MatchPart lists as the bar's buttons.
        Child(bar, "Wrapper").AddComponent<UIWrapContent>();
        GameObject ghost = Child(bar, "PowerUpsBarGhost");
        ghost.AddComponent<UIWidget>();
        ghost.AddComponent<UIDragScrollView>();
        bar.AddComponent<UIWidget>();
        bar.AddComponent<PowerUpsBar>();
    }

    static TiledObject Stairs(Layer layer, int x)
    {
        TiledObject stairs = Tiled<TiledObject>(layer, "Stairs1m", Tags.StairsStone1m, x, 0, 0);
        // The steps collider is centred 0.25 down and is 0.5 high, so it spans from −0.5 to 0
        // below the stairs' origin.
        BoxCollider steps = Child(stairs.gameObject, "Steps").AddComponent<BoxCollider>();
        steps.center = Vector3.down * 0.25f;
        steps.size = new Vector3(1f, 0.5f, 1f);
        return stairs;
    }

    static GameObject SpawnPoint(Layer layer, int x)
    {
        GameObject go = new GameObject("SpawnPoint");
        go.tag = Tags.SpawnPoint;
        go.AddComponent<SpawnPoint>();
        // The spawn point is placed through the TiledObject fetched from its object, at y 0, z 0.
        // The GameObject is returned because Map.SpawnPoints holds GameObjects.
        layer.AddTiledObject(Place(go.GetComponent<TiledObject>(), x, 0, 0));
        return go;
    }

    static T Tiled<T>(Layer layer, string name, string tag, int x, int y, int z) where T : TiledObject
    {
        GameObject go = new GameObject(name);
        go.tag = tag;
        // Adding T creates the tile component, and Place sets its grid position before the layer
        // receives it.
        T tiled = Place(go.AddComponent<T>(), x, y, z);
        layer.AddTiledObject(tiled);
        return tiled;
    }

    static T Place<T>(T tiled, int x, int y, int z) where T : TiledObject
    {
        // Tile holds whole-number grid coordinates and Size is always a single 1×1×1 tile. The
        // same instance is returned so that calls can chain.
        tiled.Tile = new Vector3(x, y, z);
        tiled.Size = Vector3.one;
        return tiled;
    }

    // A trigger box on the "Triggers" layer, the one taps look for props and power-ups on.
    static BoxCollider Trigger(GameObject go, float size)
    {
        go.layer = LayerMask.NameToLayer("Triggers");
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.size = Vector3.one * size;
        box.isTrigger = true;
        return box;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        // Passing false keeps the new child's identity local transform, so it sits at its parent's
        // origin.
        child.transform.SetParent(parent.transform, false);
        return child;
    }

    // A finger on the screen where the world point is seen: NGUI sends the click to the collider under it, here CenterEvents.
    public static void Tap(Vector3 world)
    {
        Input.mousePosition = Camera.main.WorldToScreenPoint(world);
        CenterEvents.Current.SendMessage("OnClick");
    }

    public static void Tap(TiledObject tile)
    {
        // The point is moved back by half the tile's depth to reach its front face; a tile of
        // Size.z 1 at z 0 is tapped at z −0.5.
        Tap(tile.transform.position + new Vector3(0f, 0f, -tile.Size.z / 2));
    }

    // The middle of a tile's front face.
    public static Vector3 Front(int x, int y, int z)
    {
        // For example, Front(9, 0, 0) gives (9.5, 0.5, 0), the point MatchPart taps.
        return new Vector3(x + 0.5f, y + 0.5f, z);
    }

    public static void Click(string name)
    {
        // GameObject.Find returns null for inactive or missing objects, and SendMessage on null
        // then throws a NullReferenceException.
        GameObject.Find(name).SendMessage("OnClick");
    }

    // A clip of the unit reaching one of its events: the event sent, as the clip would, and the Animator in the clip's state.
    public static void Clip(Unit unit, string animationEvent, string state = UnitIdle)
    {
        // unit.Animator is the UnitAnimator, and its Animator is the Unity component. The state is
        // played before the event is sent, so the handler sees the clip's state.
        unit.Animator.Animator.Play(state);
        unit.Animator.SendMessage(animationEvent);
    }
}
