/*
 * Each test builds the tutorial level through TutorialPart and queues a WhereToTap phase on the
 * controller. Two seconds then pass so the hand can show over the first place. Places are pushed
 * onto a stack, so Phase(3, 6) shows 6 first and 3 after it. Clicking the hand sends the unit to
 * the place under it, and the phase is done only when the unit stands there. A tap elsewhere, or
 * on a place the unit has no path to, leaves the phase waiting.
 */
using GamePlay;
using TiledObjects.MovingObjects;
using Tutorial;
using UnityEngine;
using Xunit;

// The tutorial's where-to-tap phase in the Tutorial scene (example/TutorialPart.cs): the hand over the place to tap, a tap on the hand sends the unit there.
public class TutorialTests : LevelTestHost
{
    readonly TutorialController _tutorial;
    readonly Unit _unit;

    public TutorialTests()
    {
        _tutorial = TutorialPart.Build();
        _unit = Game.Instance.ActiveUnit;
    }

    // The phase with its places, the first one to tap last.
    WhereToTap Phase(params int[] platformsX)
    {
        WhereToTap phase = new WhereToTap();
        foreach (int x in platformsX)
            phase.TapPlaces.Push(Platform(x));
        _tutorial.Phases.Enqueue(phase);
        Host.Seconds(2f);
        return phase;
    }

    static Transform Platform(int x)
    {
        // Platforms are looked up by their tile centre at height and depth 0.5, so x 6 names the
        // platform centred on 6.5.
        return Game.Instance.CurrentLevel.Platforms.GetAtWorldPos(new Vector3(x + 0.5f, 0.5f, 0.5f)).transform;
    }

    void AssertHandOver(int platformX)
    {
        Assert.True(_tutorial.HandParent.gameObject.activeSelf);
        Vector3 over = TutorialPart.Over(Platform(platformX));
        // The hand counts as over the place when it is within 0.01 units of TutorialPart.Over. On
        // failure, the message prints both positions.
        Assert.True(Vector3.Distance(over, _tutorial.HandParent.position) < 0.01f, over + " " + _tutorial.HandParent.position);
    }

    [Fact]
    public void TheHandShowsWhereToTapAndThePhaseIsDoneWhenTheUnitGetsThere()
    {
        WhereToTap phase = Phase(6);
        AssertHandOver(6);
        _tutorial.Hand.SendMessage("OnClick");
        // Clicking hides the hand at once. The unit needs more than one frame to arrive, so the
        // phase is still waiting after a frame.
        Assert.False(_tutorial.HandParent.gameObject.activeSelf);
        Host.Frame();
        Assert.False(phase.IsDone());
        Assert.True(Host.RunUntil(() => phase.IsDone(), 10f));
        Assert.Equal(6.5f, _unit.transform.position.x);
    }

    [Fact]
    public void ATapBesideTheHandOrOnAPlaceWithNoPathKeepsThePhaseWaiting()
    {
        WhereToTap phase = Phase(16);
        LevelScene.Tap(LevelScene.Front(6, 0, 0));
        _tutorial.Hand.SendMessage("OnClick");
        Host.Seconds(2f);
        Assert.Null(_unit.PathFinder.Path);
        // The unit stays on its start tile at x 3.5 with no path: neither the tap beside the hand
        // nor the hand over platform 16 moved it.
        Assert.Equal(new Vector3(3.5f, 0f, 0.5f), _unit.transform.position);
        Assert.False(phase.IsDone());
        AssertHandOver(16);
    }

    [Fact]
    public void WithTwoPlacesTheHandMovesToTheNextWhenTheFirstIsReached()
    {
        WhereToTap phase = Phase(3, 6);
        _tutorial.Hand.SendMessage("OnClick");
        Assert.True(Host.RunUntil(() => _tutorial.HandParent.gameObject.activeSelf, 10f));
        // Reaching platform 6 brings the hand back over platform 3, and MadeMoves stays at 0 for
        // this tutorial walk.
        Assert.Equal(6.5f, _unit.transform.position.x);
        Assert.Equal(0, _unit.MadeMoves);
        Assert.False(phase.IsDone());
        Host.Seconds(2f);
        AssertHandOver(3);
        _tutorial.Hand.SendMessage("OnClick");
        Assert.True(Host.RunUntil(() => phase.IsDone(), 10f));
        Assert.Equal(3.5f, _unit.transform.position.x);
    }
}
