/*
 * Drives two power-ups through the offline level scene. The test opens the bar with its button,
 * clicks a power-up, then advances the host's clock to watch the effect. The TNT test checks which
 * tiles get a marker, plants the TNT on a block and times the blast. The Super Pill test equips
 * only that power-up in the offline profile before the match starts, then checks the unit's move
 * budget over one doubled turn.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using TiledObjects;
using TiledObjects.MovingObjects;
using UI.BattleScene;
using UnityEngine;
using Xunit;

public class PowerUpTests : LevelTestHost
{
    static Transform PlaceHolders()
    {
        return GameObject.Find("PowerupsPlaceHolders").transform;
    }

    [Fact]
    public void TntIsPlantedOnTheChosenTileAndBlowsItUp()
    {
        Unit unit = StartOffline();
        LevelScene.Click("PowerUpsButton");
        Assert.True(PowerUpsBar.Instance().IsOpen);
        LevelScene.Click("TNTPowerUp");
        // The markers are the children of the placeholder object, and their world positions are
        // the tiles offered for the TNT. The checks assert that some tiles are offered and others
        // refused.
        Vector3[] spots = PlaceHolders().Cast<Transform>().Select(t => t.position).ToArray();
        Assert.Contains(new Vector3(6.5f, 4.5f, 1.5f), spots);
        Assert.Contains(new Vector3(17.5f, 0.5f, 0.5f), spots);
        Assert.Contains(new Vector3(19.5f, 1f, 0.5f), spots);
        Assert.DoesNotContain(new Vector3(18.5f, 0.5f, 0.5f), spots);
        Assert.DoesNotContain(new Vector3(3.5f, 0.5f, 0.5f), spots);

        GameObject block = GameObject.Find("Block");
        // Tapping one unit above the block picks that block's marker. One frame later all markers
        // are gone and the power-up's button has left the bar.
        LevelScene.Tap(block.transform.position + Vector3.up);
        Host.Frame();
        Assert.Equal(0, PlaceHolders().childCount);
        Assert.Null(GameObject.Find("TNTPowerUp"));
        // The block still exists after 1.5 seconds and is gone after 2.1, so the fuse ends between
        // the two. Unity's overloaded == makes a destroyed block compare equal to null.
        Host.Seconds(1.5f);
        Assert.True(block != null);
        Host.Seconds(0.6f);
        Assert.True(block == null);
        Assert.NotNull(GameObject.Find("ExplosionBricks(Clone)"));
        Assert.Null(GameObject.Find("TNT"));
        // Planting the TNT costs the unit no move.
        Assert.Equal(0, unit.MadeMoves);
    }

    [Fact]
    public void SuperPillDoublesTheMovesOfTheTurn()
    {
        // The pill is the last power-up: the unit's whip is left alone in the bar, which stops scrolling (its ghost is the last to stop).
        PlayerProfile.CreateOfflineMatchInstance().EquippedPowerups = new List<int> { ItemsCollection.Superpil.ID_INT };
        Unit unit = StartOffline();
        // Six moves to the right would reach the artefact and end the match.
        Object.Destroy(GamePlay.Game.Instance.CurrentLevel.Artefact.gameObject);
        LevelScene.Click("PowerUpsButton");
        LevelScene.Click("SuperpilPowerUp");
        Host.Frame();
        // The pill doubles the turn's budget, leaving six moves. With the artefact destroyed, the
        // walk toward tile 12 can use all six.
        Assert.Equal(6, unit.TurnMoves);
        Assert.Null(GameObject.Find("SuperpilPowerUp"));
        Assert.False(GameObject.Find("PowerUpsBarGhost").GetComponent<UIDragScrollView>().enabled);
        LevelScene.Tap(LevelScene.Front(12, 0, 0));
        Assert.Equal(6, PathViewer.Instance.Balls.Count(b => b.name == "GreenBall"));
        // Path[5] is the sixth step. The unit stands half a tile below a path point, so this is
        // where it must stop.
        Vector3 sixth = unit.PathFinder.Path[5].Point + Vector3.down * 0.5f;
        Assert.True(Host.RunUntil(() => !unit.GetController().Busy, 10f));
        Assert.Equal(sixth, unit.transform.position);
        Assert.Equal(3, unit.TurnMoves);
    }
}
