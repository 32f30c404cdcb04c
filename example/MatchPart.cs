/*
 * Plays an offline match and then one against the bot, both on Level4. The offline run registers
 * prefabs, loads the scene, builds it, taps a platform and waits for the unit's controller to go
 * idle. The bot match logs in, calls Match.Init as the initiator against "Bot" before the level
 * loads, plants TNT on the block, and lets turns pass until the end-of-match dialog appears. It
 * then presses Ok and waits for the server's statistics. A handler on OnTurnSwitched prints each
 * turn change as it happens.
 */
using System;
using System.Linq;
using GamePlay;
using LeopotamGroup.Network;
using MainScreen;
using NGUIExtensions;
using TiledObjects.MovingObjects;
using UI.BattleScene;
using UnityEngine;
using UnityEngine.SceneManagement;

// The host's part for the match: a level scene, taps, frames, and what the game does with them.
static class MatchPart
{
    public static void Run(string entryPoint)
    {
        Console.WriteLine("== Offline match");
        LevelScene.RegisterPrefabs();
        SceneManager.LoadScene("Level4");
        // LoadScene takes effect in the next frame, so one frame passes before Build adds the
        // level's objects.
        Host.Frame();
        LevelScene.Build();
        Host.Frames(3);
        Unit unit = Game.Instance.ActiveUnit;
        Console.WriteLine("unit \"" + unit.name + "\" at " + unit.transform.position + ", mode " + Game.PlayMode);
        Console.WriteLine("treasure in the vase: " + (GameObject.Find("BigVase").transform.Find("Model/Coin") != null));
        // Front(9, 0, 0) is (9.5, 0.5, 0), the front-face centre of the lower-floor tile at x 9.
        LevelScene.Tap(LevelScene.Front(9, 0, 0));
        Console.WriteLine("tap on the platform at x 9: " + Balls());
        Host.RunUntil(() => !unit.GetController().Busy, 10f);
        Console.WriteLine("unit walked to " + unit.transform.position + ", state " + unit.Fsm.CurrentState.StateID + ", moves reset offline: " + unit.MadeMoves);
        AgainstTheBot(entryPoint);
        Host.Quit();
    }

    static string Balls()
    {
        // Path balls are counted by name, green and red separately.
        return PathViewer.Instance.Balls.Count(b => b.name == "GreenBall") + " green and " + PathViewer.Instance.Balls.Count(b => b.name == "RedBall") + " red path balls";
    }

    static void AgainstTheBot(string entryPoint)
    {
        Console.WriteLine("== Match against the bot");
        OnlinePart.LogIn(entryPoint);
        Console.WriteLine("profile: coins " + PlayerProfile.Current.Coins + ", power-ups equipped " + PlayerProfile.Current.EquippedPowerups.Count);

        SceneManager.LoadScene("Matching");
        Host.Frame();
        Match match = Match.Instance;
        // The local side is colour 0 and the bot colour 1. The group is null and the bot is at
        // level 1 with unit 0.
        match.Init(Match.INITIATOR_SIDE, null, "Bot", new MatchInfo { localColor = 0, remoteColor = 1, botLevel = 1, botUnit = 0 });
        SceneManager.LoadScene("Level4");
        Host.Frame();
        LevelScene.Build();
        Host.RunUntil(() => match.Ready, 10f);
        Host.Frames(3);
        Console.WriteLine("units: " + match.LocalPlayer.name + " at " + match.LocalPlayer.transform.position + ", " + match.EnemyPlayer.name + " at " + match.EnemyPlayer.transform.position + ", local turn " + match.LocalPlayerTurn);
        Clock clock = GameObject.Find("Clock").GetComponent<Clock>();
        // Each turn switch prints whose turn it is and the clock's label. On the bot's turns it
        // also prints the artefact's position and the path balls.
        match.OnTurnSwitched += () => Console.WriteLine("turn: " + (match.LocalPlayerTurn ? "player" : "bot") + " at " + Time.time.ToString("0.0") + " s, clock " + clock.GetComponentInChildren<UILabel>().text + (match.LocalPlayerTurn ? "" : ", bot heading for the " + Game.Instance.CurrentLevel.Artefact.name + " at " + Game.Instance.CurrentLevel.Artefact.transform.position + ": " + Balls()));

        LevelScene.Click("PowerUpsButton");
        Console.WriteLine("power-ups bar open: " + PowerUpsBar.Instance().IsOpen + ", buttons: " + string.Join(" ", GameObject.Find("Wrapper").transform.Cast<Transform>().Select(t => t.name)));
        LevelScene.Click("TNTPowerUp");
        Transform placeHolders = GameObject.Find("PowerupsPlaceHolders").transform;
        Console.WriteLine("TNT placeholders shown: " + placeHolders.childCount);
        GameObject block = GameObject.Find("Block");
        // The tap lands one world unit above the block's position.
        LevelScene.Tap(block.transform.position + Vector3.up);
        // A destroyed Unity object compares equal to null, so the wait ends once the explosion has
        // removed the block.
        Host.RunUntil(() => block == null, 5f);
        Console.WriteLine("TNT planted on the block and exploded: block gone " + (block == null) + ", equipped power-ups left on the server " + PlayerProfile.Current.EquippedPowerups.Count);

        // The turn first has to leave the player; without this wait, the next RunUntil would
        // return at once while it is still the player's turn.
        Host.RunUntil(() => !match.LocalPlayerTurn, 30f);
        Host.RunUntil(() => match.LocalPlayerTurn, 30f);
        Console.WriteLine("bot at " + match.EnemyPlayer.transform.position + " after its turn");
        Host.Seconds(3f);
        Console.WriteLine("3 s into the player's turn, clock " + clock.GetComponentInChildren<UILabel>().text + "; skip turn");
        // Skipping hands the turn back to the bot, which then reaches the artefact.
        LevelScene.Click("SkipTurnButton");
        Host.RunUntil(() => GameObject.Find("EndOfMatchDialog") != null, 30f);
        Console.WriteLine("bot reached the artefact: winner " + match.EnemyPlayer.IsWinner + ", at " + match.EnemyPlayer.transform.position);
        GameObject dialog = GameObject.Find("EndOfMatchDialog");
        Console.WriteLine("end-of-match dialog: " + dialog.transform.Find("Title").GetComponent<UILocalizeRtlSupport>()._key + ", opponent " + dialog.transform.Find("OpponentName").GetComponent<UILabel>().text + ", score " + dialog.transform.Find("MatchScoreValue").GetComponent<UILabel>().text);
        dialog.transform.Find("OkButton").SendMessage("OnClick");
        Host.Frame();
        Console.WriteLine("\"Ok\" pressed: scene " + SceneManager.GetActiveScene().name);
        bool answered = false;
        // GetStatistics answers through the callback, and the flag lets RunUntil wait for it with
        // no limit given.
        NetworkManager.Instance.GetStatistics(Player.Credentials.Instance.DisplayName, (name, statistics) =>
        {
            Console.WriteLine("result submitted, statistics of " + name + ": wins " + statistics.NoWins + ", loses " + statistics.NoLoses);
            answered = true;
        });
        Host.RunUntil(() => answered);
        Console.WriteLine("errors: " + Host.Exceptions.Count);
    }
}
