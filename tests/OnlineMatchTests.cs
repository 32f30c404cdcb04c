/*
 * Plays online matches between this device and a second one run by Peer. Meet logs in, joins the
 * matcher, starts the peer and waits until both units exist. Each test then plays a turn and
 * compares its own state with the string the peer's method returns from Join. SleepPerFrameMs is
 * set to 1 for these tests and reset to 0 in Dispose, which stops the server before the peer is
 * disposed.
 */
using System.IO;
using Data;
using GamePlay;
using LeopotamGroup.Network;
using LeopotamGroup.Serialization;
using LevelBuilder;
using TiledObjects.MovingObjects;
using Player;
using UnityEngine;
using Xunit;

// Two devices meet on the server: the test's, which plays first, and the opponent in a Peer (example/OnlinePart.cs), which quits the game on its turn.
public class OnlineMatchTests : ScreenTestHost
{
    Peer _peer;

    public OnlineMatchTests()
    {
        // Prefabs are registered before any level is built.
        LevelScene.RegisterPrefabs();
        Host.SleepPerFrameMs = 1;
    }

    public override void Dispose()
    {
        Server.Stop();
        if (_peer != null)
            _peer.Dispose();
        Host.SleepPerFrameMs = 0;
        base.Dispose();
    }

    /// <summary>
    /// The default names pick the peer method named in the class comment; one test passes this
    /// class and its Loser method instead.
    /// </summary>
    Match Meet(string peerType = "OnlinePart", string peerMethod = "Opponent")
    {
        OnlinePart.LogIn(EntryPoint);
        OnlinePart.JoinMatcher();
        // This device joins the matcher before the peer starts, and the first test expects it to
        // be the match's initiator.
        _peer = new Peer(peerType, peerMethod, EntryPoint, Path.Combine(Host.DataPath, "peer"));
        Match match = OnlinePart.WaitForUnits();
        Assert.True(match.Ready);
        return match;
    }

    [Fact]
    public void TheMoveIsMirroredOnTheOpponentsDeviceAndItsLeavingEndsTheMatch()
    {
        Match match = Meet();
        Assert.Equal(Game.Mode.Online, Game.PlayMode);
        Assert.True(match.IsInitiator);
        Assert.Equal("player2", match.OpponentName);
        NetworkObject mine = match.LocalPlayer.NetworkController.NetworkObject;
        NetworkObject theirs = match.EnemyPlayer.NetworkController.NetworkObject;
        // Each device owns only its own unit's network object; the two objects have different IDs,
        // and the enemy's object is in the match group.
        Assert.True(mine.IsOwner);
        Assert.False(theirs.IsOwner);
        Assert.NotEqual(mine.ID, theirs.ID);
        Assert.Equal(match.MatchGroupAddress, theirs.Group);
        Assert.Equal(new Vector3(12.5f, 0f, 0.5f), match.EnemyPlayer.transform.position);

        LevelScene.Tap(LevelScene.Front(6, 0, 0));
        // Tapping the tile at 6 uses all three moves of the turn.
        Assert.True(Host.RunUntil(() => match.LocalPlayer.MadeMoves == 3 && !match.LocalPlayer.GetController().Busy, 10f));
        Vector3 walked = match.LocalPlayer.transform.position;
        Assert.True(Host.RunUntil(() => !match.LocalPlayerTurn, 30f));
        Assert.True(Host.RunUntil(() => GameObject.Find("EndOfMatchDialog") != null, 30f));
        Assert.False(match.IsNextMatchAvailable);
        // The peer returns where it saw this unit, formatted with Vector3.ToString; a string match
        // means both devices agree on the rounded position.
        Assert.Equal(walked.ToString(), _peer.Join());
        Assert.Empty(Host.Exceptions);
    }

    [Fact]
    public void ATurnOfOneStepEndedByTheClockPassesToTheOpponent()
    {
        Match match = Meet();
        LevelScene.Tap(LevelScene.Front(2, 0, 0));
        Assert.True(Host.RunUntil(() => !match.LocalPlayerTurn, 40f));
        // From x 3.5, the one step toward the tile at 2 ends at 2.5. The turn ends only when the
        // clock runs out, hence the 40-second wait.
        Assert.Equal(2.5f, match.LocalPlayer.transform.position.x);
        Assert.Equal(match.LocalPlayer.transform.position.ToString(), _peer.Join());
    }

    // The second device of a lost match: it skips its turn and, once the winner has left, tells its losses on the server.
    public static string Loser(string entryPoint, string dataPath)
    {
        Host.DataPath = dataPath;
        // Repeats the constructor's setup, because this method runs on the peer's device and not
        // through this class's constructor.
        Host.SleepPerFrameMs = 1;
        LevelScene.RegisterPrefabs();
        OnlinePart.LogIn(entryPoint);
        OnlinePart.JoinMatcher();
        Match match = OnlinePart.WaitForUnits();
        Host.RunUntil(() => match.LocalPlayerTurn, 40f);
        LevelScene.Click("SkipTurnButton");
        bool left = false;
        // The leave handler is attached only after the skip, and the wait for the winner to leave
        // may last up to 600 seconds.
        NetworkManager.Instance.OnLeaveGroupEvent += (user, group) => left = true;
        Host.RunUntil(() => left, 600f);
        // Four more seconds let the end of the match finish before the statistics are requested.
        Host.Seconds(4f);
        Statistics statistics = null;
        NetworkManager.Instance.GetStatistics(Credentials.Instance.DisplayName, (name, s) => statistics = s);
        Host.RunUntil(() => statistics != null);
        Host.Quit();
        // The loss count as a string; the winning test expects "1".
        return statistics.NoLoses.ToString();
    }

    [Fact]
    public void TheLoserEndsTheMatchOnceWhenTheWinnerLeavesAfterReachingTheArtefact()
    {
        Match match = Meet("OnlineMatchTests", "Loser");
        // Three moves on the first turn; the winner reaches the artefact on its second turn, after
        // the loser has skipped.
        LevelScene.Tap(LevelScene.Front(6, 0, 0));
        Assert.True(Host.RunUntil(() => !match.LocalPlayerTurn, 30f));
        Assert.True(Host.RunUntil(() => match.LocalPlayerTurn, 30f));
        // At Unity's pace, so that the loser's end of the match is over before the winner leaves.
        Host.SleepPerFrameMs = 33;
        LevelScene.Tap(LevelScene.Front(8, 0, 0));
        Assert.True(Host.RunUntil(() => GameObject.Find("EndOfMatchDialog") != null, 30f));
        Assert.Equal("1", _peer.Join());
    }

    [Fact]
    public void OnTheOpponentsTurnATapIsIgnoredAndItsTicksRunTheClock()
    {
        Match match = Meet();
        LevelScene.Click("SkipTurnButton");
        Assert.False(match.LocalPlayerTurn);
        UILabel clock = GameObject.Find("Clock").GetComponentInChildren<UILabel>();
        string full = clock.text;

        LevelScene.Tap(LevelScene.Front(6, 0, 0));
        // A tap during the opponent's turn computes no path and leaves the controller idle.
        Assert.Null(match.LocalPlayer.PathFinder.Path);
        Assert.False(match.LocalPlayer.GetController().Busy);
        // The clock label changes while the opponent plays, driven by its ticks.
        Assert.True(Host.RunUntil(() => clock.text != full, 10f));
        Assert.Equal(new Vector3(3.5f, 0f, 0.5f), match.LocalPlayer.transform.position);
        // The peer sees the unit still at the spawn point, formatted as Vector3.ToString prints
        // it.
        Assert.Equal("(3.5, 0.0, 0.5)", _peer.Join());
    }

    [Fact]
    public void TheOpponentsTreasureMessageReachingItsUnitBeforeTheUnitStartsStillHidesTheTreasure()
    {
        // This device joins as the enemy side, and after the level is built the vase has no coin.
        Match.Instance.Init(Match.ENEMY_SIDE, "match1", "player1", new MatchInfo { localColor = 1, remoteColor = 0 });
        LevelScene.Build();
        Host.Frames(3);
        Transform vase = GameObject.Find("BigVase").transform;
        Assert.Null(vase.Find("Model/Coin"));

        // As one frame's messages: the opponent's unit created (its Start is still to come), then its treasure in the vase.
        Unit unit = Unit.InstantiateMatchUnit(Map.Instance.GetSpawnPointForEnemyPlayer(Match.ENEMY_SIDE).transform, "EnemyPlayer", 1, 0, "match1", false);
        // The unit is created and its treasure message handled in the same frame, before the
        // unit's Start has run; the coin must still appear without any exception.
        unit.NetworkController.SendMessage("CreateTreasure", JsonSerialization.Serialize(new SerializableVector(vase.position)));
        Assert.NotNull(vase.Find("Model/Coin"));
        Assert.Empty(Host.Exceptions);
    }
}
