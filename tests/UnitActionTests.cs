/*
 * Starts the offline level with a chosen character, places the unit by setting its transform, then
 * taps or clicks to trigger an action. Each test reads back the unit's state machine, position or
 * sounds. Record subscribes to the state machine's change event and collects each state entered,
 * so its list shows the order of states a tap led to. The tests cover climbing, the side jump, the
 * lever-driven platform and the win on reaching the artefact.
 */
using System.Collections.Generic;
using GamePlay;
using LeopotamGroup.FX;
using TiledObjects;
using TiledObjects.MovingObjects;
using UnityEngine;
using Xunit;

public class UnitActionTests : LevelTestHost
{
    static List<MovingObject.States> Record(Unit unit)
    {
        var states = new List<MovingObject.States>();
        // The list fills only from the moment of subscription, so states entered earlier are
        // missing. The handler stays attached for the rest of the test.
        unit.Fsm.OnStateChanged += (from, to) => states.Add(to);
        return states;
    }

    [Fact]
    public void UnitClimbsOntoALedgeOneTileUpAndBrutalWithHisClimbOntoAFloorThreeUp()
    {
        Unit unit = StartOffline(2);
        unit.transform.position = new Vector3(9.5f, 0f, 0.75f);
        List<MovingObject.States> states = Record(unit);
        TapAndWalk(unit, LevelScene.Front(9, 1, 1));
        // Climbing one tile up passes only through the climb-onto-platform state and then idle,
        // lifting the unit by exactly one to y 1.
        Assert.Equal(new[] { MovingObject.States.ClimbUpPlaform, MovingObject.States.Idle }, states);
        Assert.Equal(1f, unit.transform.position.y);
        // The idle clip's start puts a unit the climb left off the grid onto its target.
        LevelScene.Clip(unit, "OnAnimationStart");
        Assert.Equal(new Vector3(9.5f, 1f, 1.25f), unit.transform.position);

        unit.transform.position = new Vector3(6.5f, 0f, 0.75f);
        TapAndWalk(unit, LevelScene.Front(7, 0, 0));
        LevelScene.Click("PowerUpsButton");
        LevelScene.Click("ClimbPowerUp");
        // With character 2, clicking the climb power-up after the walk to tile 7 puts the unit
        // straight into the Climb state.
        Assert.Equal(MovingObject.States.Climb, unit.Fsm.CurrentState.StateID);
    }

    [Fact]
    public void LaylaJumpsToAPlatformTwoTilesAsideWithTheTwoMetreJump()
    {
        Unit unit = StartOffline(1);
        // Walking past the artefact would end the match.
        Object.Destroy(Game.Instance.CurrentLevel.Artefact.gameObject);
        TapAndWalk(unit, LevelScene.Front(7, 0, 0));
        TapAndWalk(unit, LevelScene.Front(9, 0, 0));
        // The two walks leave the unit at x 9.5. From there the jump power-up chooses the
        // two-metre jump, which the Is2m animator flag shows.
        Assert.Equal(9.5f, unit.transform.position.x);
        LevelScene.Click("PowerUpsButton");
        LevelScene.Click("JumpPowerUp");
        Assert.Equal(MovingObject.States.JumpSide, unit.Fsm.CurrentState.StateID);
        Assert.True(unit.Animator.Animator.GetBool(UnitAnimator.Parameters.Is2m));
        Host.Seconds(0.3f);
        // The sound manager's second AudioSource plays the character's grunt 0.3 seconds into the
        // jump.
        Assert.Equal("female attack grunt fight 2", SoundManager.Instance.GetComponents<AudioSource>()[1].clip.name);
    }

    [Fact]
    public void PullingALeverBringsItsPlatformOverTheGapAndItCarriesTheUnitBack()
    {
        Unit unit = StartOffline();
        unit.transform.position = new Vector3(13f, 0f, 0.25f);
        Lever lever = GameObject.Find("Lever").GetComponent<Lever>();
        Transform ferry = lever.TargetPlatform;
        List<MovingObject.States> states = Record(unit);
        // Tapping the lever's own tile starts the pull and marks the lever used at once.
        LevelScene.Tap(LevelScene.Front(13, 0, 0));
        Assert.Equal(MovingObject.States.PullLever, unit.Fsm.CurrentState.StateID);
        Assert.True(lever.IsUsed);

        Host.Seconds(2.1f);
        // At 2.1 seconds the platform is at 14.5, partway along. It ends at 16.5 with the unit
        // carried along and then detached, its parent back to null. The three-digit precision
        // absorbs float drift from the motion.
        Assert.Equal(14.5f, ferry.position.x, 3);
        Assert.True(Host.RunUntil(() => unit.Fsm.CurrentState.StateID == MovingObject.States.Idle, 5f));
        Assert.Equal(16.5f, ferry.position.x, 3);
        Assert.Equal(16.5f, unit.transform.position.x, 3);
        Assert.Null(unit.transform.parent);
        Assert.Equal(new[] { MovingObject.States.PullLever, MovingObject.States.Idle }, states);
    }

    [Fact]
    public void ReachingTheArtefactOfflineIsAWinToo()
    {
        Unit unit = StartOffline();
        unit.transform.position = new Vector3(6.5f, 0f, 0.75f);
        // From 6.5, a tap on tile 8 walks onto the artefact. Reaching it offline enters Win and
        // marks the unit as the winner.
        LevelScene.Tap(LevelScene.Front(8, 0, 0));
        Assert.True(Host.RunUntil(() => unit.Fsm.CurrentState.StateID == MovingObject.States.Win, 5f));
        Assert.True(unit.IsWinner);
        Assert.Equal("win", SoundManager.Instance.GetComponents<AudioSource>()[1].clip.name);
    }
}
