/*
 * Runs level tests against a game server that each test starts for itself: the constructor starts
 * the server and opens the main menu pointed at its address, and Dispose runs the host's teardown
 * before stopping the server. Each step that waits on the level or on a server reply polls through
 * Host.RunUntil with a five-second limit, so a reply that never arrives fails its assertion
 * instead of hanging.
 */
using System.Linq;
using Data;
using GamePlay;
using LeopotamGroup.Network;
using Player;
using TiledObjects;
using TiledObjects.MovingObjects;
using TiledObjects.Props;
using UnityEngine;
using Xunit;

// The match's calls on the server stand-in: coins a vase gives, a won match's result and artefact piece.
public class MatchServerTests : LevelTestHost
{
    /// <summary>
    /// The constructor builds the URL from Port, read after Start, not from the 0 passed here.
    /// </summary>
    readonly GameServer.Server _server = new GameServer.Server(0);

    public MatchServerTests()
    {
        _server.Start();
        Assert.True(ShopScenes.StartOnMainMenu("http://127.0.0.1:" + _server.Port + "/"));
    }

    public override void Dispose()
    {
        base.Dispose();
        _server.Stop();
    }

    [Fact]
    public void SearchingTheVaseWithTheTreasureEarnsItsCoins()
    {
        Unit unit = StartOffline();
        unit.transform.position = new Vector3(6f, 0f, 0.25f);
        Vase vase = GameObject.Find("BigVase").GetComponent<Vase>();
        LevelScene.Tap(LevelScene.Front(5, 0, 0));
        // The state is asserted straight after Tap with no frames run, so the tap puts the unit
        // into its search at once.
        Assert.Equal(MovingObject.States.SearchVase, unit.Fsm.CurrentState.StateID);
        Assert.True(vase.IsUsed);
        Assert.True(Host.RunUntil(() => vase.transform.Find("CoinVolcano") != null, 5f));
        Assert.Null(vase.transform.Find("Model/Coin"));
        // EarnedCoins is polled for exactly 60, so a reward counted twice would overshoot and end
        // in a timeout.
        Assert.True(Host.RunUntil(() => PlayerProfile.Current.EarnedCoins == 60, 5f));
        Assert.True(Host.RunUntil(() => unit.Fsm.CurrentState.StateID == MovingObject.States.Idle, 5f));
    }

    [Fact]
    public void ReachingTheArtefactWinsTheMatchAndItsPiece()
    {
        Match match = StartAgainstTheBot();
        Unit unit = match.LocalPlayer;
        Artefact artefact = Game.Instance.CurrentLevel.Artefact;
        // Snapshot of the pieces already used, so the wait below can tell when a new one has been
        // added.
        int[] before = PlayerProfile.Current.GetUsedPieces(artefact.ArtefactDataItem.ID_INT);
        unit.transform.position = new Vector3(6.5f, 0f, 0.75f);
        LevelScene.Tap(LevelScene.Front(8, 0, 0));
        Assert.True(Host.RunUntil(() => unit.Fsm.CurrentState.StateID == MovingObject.States.Win, 5f));
        Assert.True(unit.IsWinner);
        Assert.False(match.IsNextMatchAvailable);

        Assert.True(Host.RunUntil(() => GameObject.Find("EndOfMatchDialog") != null, 5f));
        Transform dialog = GameObject.Find("EndOfMatchDialog").transform;
        Assert.Equal("ui.endofmatch.victory.title", dialog.Find("Title").GetComponent<NGUIExtensions.UILocalizeRtlSupport>()._key);
        // The collected artefact must be reparented under the dialog node named after the artefact
        // plus "Root".
        Assert.Same(dialog.Find(artefact.ArtefactDataItem.Name + "Root"), Artefact.Collected.transform.parent);
        Assert.True(Host.RunUntil(() => PlayerProfile.Current.GetUsedPieces(artefact.ArtefactDataItem.ID_INT).Length > before.Length, 5f));
        // A longer list alone is not enough; this artefact's own piece index must be among the
        // used pieces.
        Assert.Contains(artefact.PieceIndex, PlayerProfile.Current.GetUsedPieces(artefact.ArtefactDataItem.ID_INT));

        Statistics statistics = null;
        NetworkManager.Instance.GetStatistics(Credentials.Instance.DisplayName, (name, s) => statistics = s);
        Assert.True(Host.RunUntil(() => statistics != null, 5f));
        // The count is exactly 1 because xUnit creates a fresh instance for each test, and each
        // instance creates and starts its own server.
        Assert.Equal(1, statistics.NoWins);
    }
}
