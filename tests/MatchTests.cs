/*
 * Tests play on one device, either offline or against the bot. Each test starts a level with
 * StartOffline or StartAgainstTheBot and drives it with taps, button clicks or OnDrag messages. It
 * then advances time with Host.Seconds or Host.RunUntil and checks unit positions, turn ownership,
 * path markers, the turn clock and the camera.
 */
using System.Linq;
using GamePlay;
using TiledObjects.MovingObjects;
using TiledObjects.MovingObjects.Controllers;
using UnityEngine;
using Xunit;

public class MatchTests : LevelTestHost
{
    /// <summary>
    /// Counts the path markers of one colour by object name, skipping entries whose objects have
    /// been destroyed; Unity makes those compare equal to null.
    /// </summary>
    static int Balls(string name)
    {
        return PathViewer.Instance.Balls.Count(b => b != null && b.name == name);
    }

    [Fact]
    public void OfflineMatchSpawnsTheUnitHidesTheTreasureAndWalksThreeMovesOfATappedPath()
    {
        Unit unit = StartOffline();
        Assert.Equal(Game.Mode.Offline, Game.PlayMode);
        // Offline, the unit spawns at (3.5, 0, 0.5), and the treasure's coin is already in the big
        // vase.
        Assert.Equal(new Vector3(3.5f, 0f, 0.5f), unit.transform.position);
        Assert.NotNull(GameObject.Find("BigVase").transform.Find("Model/Coin"));

        LevelScene.Tap(LevelScene.Front(9, 0, 0));
        // A tapped path shows green markers for the three moves of this turn and red ones for the
        // rest; a path of 7 points gives 3 green and 4 red.
        Assert.Equal(3, Balls("GreenBall"));
        Assert.Equal(unit.PathFinder.Path.Length - 3, Balls("RedBall"));
        Assert.True(Host.RunUntil(() => !unit.GetController().Busy, 10f));
        // Starting from x 3.5, three one-tile moves stop at 6.5, short of the tapped tile at 9.
        // After that the move counter is 0 again and the path is cleared.
        Assert.Equal(6.5f, unit.transform.position.x);
        Assert.Equal(0, unit.MadeMoves);
        Assert.Null(unit.PathFinder.Path);
    }

    [Fact]
    public void TapsOnNothingOrOnAnUnreachableTileLeaveTheUnitWhereItIs()
    {
        Unit unit = StartOffline();
        // The first tap is aimed 20 units above the level and hits nothing; the tile at 17 cannot
        // be reached. Neither tap makes the controller busy, and a second later the unit has not
        // moved and no markers exist.
        LevelScene.Tap(new Vector3(3.5f, 20f, 0f));
        Assert.False(unit.GetController().Busy);
        LevelScene.Tap(LevelScene.Front(17, 0, 0));
        Assert.False(unit.GetController().Busy);
        Host.Seconds(1f);
        Assert.Equal(new Vector3(3.5f, 0f, 0.5f), unit.transform.position);
        Assert.Empty(PathViewer.Instance.Balls);
    }

    [Fact]
    public void BotMatchSpawnsBothUnitsAndTheBotWalksTowardTheArtefactOnItsTurn()
    {
        Match match = StartAgainstTheBot();
        Assert.Equal(Game.Mode.BotFight, Game.PlayMode);
        Assert.Equal(new Vector3(3.5f, 0f, 0.5f), match.LocalPlayer.transform.position);
        Assert.Equal(new Vector3(12.5f, 0f, 0.5f), match.EnemyPlayer.transform.position);
        Assert.IsType<EnemyUnitController>(match.EnemyPlayer.GetController());
        Assert.IsType<UnitController>(match.LocalPlayer.GetController());
        Assert.True(match.LocalPlayerTurn);
        Assert.Same(match.LocalPlayer, Game.Instance.ActiveUnit);

        // The turn passes during the Click itself: right after it, the bot is active and already
        // has a path, whose last point is its goal.
        LevelScene.Click("SkipTurnButton");
        Assert.False(match.LocalPlayerTurn);
        Assert.Same(match.EnemyPlayer, Game.Instance.ActiveUnit);
        Assert.Equal(new Vector3(8.5f, 0.5f, 0.75f), match.EnemyPlayer.PathFinder.Path.Last().Point);
        GameObject skip = Object.FindObjectOfType<MatchUIController>().SkipTurnButton.gameObject;
        // The skip button stays hidden for the whole of the bot's turn and comes back when the
        // turn returns.
        Assert.False(skip.activeSelf);
        Assert.True(Host.RunUntil(() => match.LocalPlayerTurn, 10f));
        // From its spawn at x 12.5, the bot's three moves end at 9.5.
        Assert.Equal(9.5f, match.EnemyPlayer.transform.position.x);
        Assert.True(skip.activeSelf);
    }

    [Fact]
    public void TheBotGivesItsTurnUpWhenItCannotReachTheArtefact()
    {
        Match match = StartAgainstTheBot();
        // With the artefact moved out to x 17.5, the bot finds no path.
        Game.Instance.CurrentLevel.Artefact.transform.position = new Vector3(17.5f, 0.5f, 0.5f);
        int switches = 0;
        match.OnTurnSwitched += () => switches++;
        LevelScene.Click("SkipTurnButton");
        // Two switches within the one Click: to the bot and back again, with no frames run in
        // between.
        Assert.Equal(2, switches);
        Assert.True(match.LocalPlayerTurn);
        // Two seconds later it is still the local turn and the bot has not left its spawn.
        Host.Seconds(2f);
        Assert.True(match.LocalPlayerTurn);
        Assert.Equal(new Vector3(12.5f, 0f, 0.5f), match.EnemyPlayer.transform.position);
    }

    [Fact]
    public void TheTurnClockCountsTheTurnDownAndEndsItWhenTheTimeIsOut()
    {
        Match match = StartAgainstTheBot();
        UILabel text = GameObject.Find("Clock").transform.Find("Text").GetComponent<UILabel>();
        float start = Time.time;
        Assert.Equal("15", text.text);
        // The label counts down from "15" and should read "10" about five seconds in, inside a 4.5
        // to 5.5 second window.
        Assert.True(Host.RunUntil(() => text.text == "10", 6f));
        Assert.InRange(Time.time - start, 4.5f, 5.5f);
        Assert.True(Host.RunUntil(() => !match.LocalPlayerTurn, 10f));
        // The turn ends 16 to 19 seconds after the start, and the label is back at "15" for the
        // next turn.
        Assert.InRange(Time.time - start, 16f, 19f);
        Assert.Equal("15", text.text);
    }

    [Fact]
    public void CameraFollowsTheUnitWithinItsBoundsPansAndComesBackToIt()
    {
        Unit unit = StartOffline();
        Host.Seconds(1f);
        Transform camera = Camera.main.transform;
        UISprite back = GameObject.Find("BackToPlayer").GetComponent<UISprite>();
        Assert.Equal(3.5f, camera.position.x, 2);
        // While the camera is centred on the unit, the BackToPlayer button is fully transparent.
        Assert.Equal(0f, back.alpha);

        GameObject.Find("CenterEvents").SendMessage("OnDrag", new Vector2(-300f, 0f));
        Host.Seconds(1f);
        // A 300 px drag to the left moves the camera from x 3.5 to 6.5.
        Assert.Equal(6.5f, camera.position.x, 2);
        GameObject.Find("CenterEvents").SendMessage("OnDrag", new Vector2(0f, -2000f));
        Host.Seconds(1f);
        // A 2000 px drag stops at y 5, the bound, and the button becomes visible once the camera
        // is away from the unit.
        Assert.Equal(5f, camera.position.y, 2);
        Assert.Equal(1f, back.alpha);

        LevelScene.Click("BackToPlayer");
        Host.Seconds(1f);
        Assert.Equal(3.5f, camera.position.x, 2);
        // Back on the unit, the camera returns to x 3.5 and height 1.7, and the button is hidden
        // again.
        Assert.Equal(1.7f, camera.position.y, 2);
        Assert.Equal(0f, back.alpha);

        // Switched off and on again, it still pans.
        CameraFollow follow = camera.GetComponent<CameraFollow>();
        follow.enabled = false;
        follow.enabled = true;
        GameObject.Find("CenterEvents").SendMessage("OnDrag", new Vector2(-300f, 0f));
        Host.Seconds(1f);
        Assert.Equal(6.5f, camera.position.x, 2);
    }
}
