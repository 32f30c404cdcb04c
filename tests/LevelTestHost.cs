using BattleScene;
using GamePlay;
using LeopotamGroup.Network;
using TiledObjects.MovingObjects;
using UnityEngine;
using Xunit;

// A level scene as the example builds it, and the two ways a match starts in it.
public abstract class LevelTestHost : TestHost
{
    protected LevelTestHost()
    {
        // Registers the scene's prefabs before any test builds the level.
        LevelScene.RegisterPrefabs();
    }

    // No match was made: MatchController starts an offline one, with the unit the scene asks for (2 is Brutal).
    protected static Unit StartOffline(int unit = 0)
    {
        LevelScene.Build();
        Object.FindObjectOfType<MatchController>().DesiredUnitIndex = unit;
        // Three frames let MatchController start the match and set the active unit.
        Host.Frames(3);
        return Game.Instance.ActiveUnit;
    }

    // As the matching screen does for a match against the bot.
    protected static Match StartAgainstTheBot()
    {
        if (PlayerProfile.Current == null)
            PlayerProfile.CreateOfflineMatchInstance();
        Match match = Match.Instance;
        match.Init(Match.INITIATOR_SIDE, null, "Bot", new MatchInfo { localColor = 0, remoteColor = 1, botLevel = 1, botUnit = 0 });
        LevelScene.Build();
        Assert.True(Host.RunUntil(() => match.Ready, 5f));
        // Two more frames after Ready, before the test reads the match.
        Host.Frames(2);
        return match;
    }

    protected static void TapAndWalk(Unit unit, Vector3 world)
    {
        LevelScene.Tap(world);
        // The controller is busy right after the tap. The helper then waits up to 10 s for the
        // walk to end.
        Assert.True(unit.GetController().Busy);
        Assert.True(Host.RunUntil(() => !unit.GetController().Busy, 10f));
    }
}
