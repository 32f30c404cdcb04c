/*
 * Checks the level scene that LevelScene builds. It covers where a Layer places tiled objects, how
 * ladder and stair ends are found, and which colliders stay for play. It then covers how the
 * PathFinder routes over the AI grid and links levers to their platforms. Tests that need a
 * running unit start an offline match through StartOffline and use that unit's PathFinder. The
 * others build the scene and run frames themselves.
 */
using System.Linq;
using AI;
using GamePlay;
using LevelBuilder;
using TiledObjects;
using TiledObjects.MovingObjects;
using UnityEngine;
using Xunit;

public class LevelTests : LevelTestHost
{
    /// <summary>
    /// Matches on both name and tag, because the ladder's bottom and top pieces are both named
    /// Ladder. Gives the first match, or null if there is none.
    /// </summary>
    static TiledObject Find(string name, string tag)
    {
        foreach (TiledObject to in Object.FindObjectsOfType<TiledObject>())
            if (to.name == name && to.tag == tag)
                return to;
        return null;
    }

    [Fact]
    public void TilesSitOnTheirLayerAndLaddersAndStairsKnowTheirEnds()
    {
        LevelScene.Build();
        Host.Frame();
        Assert.Equal(new Vector3(9.5f, 1.5f, 1.5f), GameObject.Find("Ledge").transform.position);
        Layer moved = Layer.Instantiate();
        moved.transform.position = new Vector3(2f, 1f, 0f);
        TiledObject wide = new GameObject("Wide").AddComponent<TiledObject>();
        wide.Tile = new Vector3(1f, 0f, 1f);
        wide.Size = new Vector3(2f, 1f, 0.5f);
        // The tile is empty before the object is added; adding it places the object and registers
        // it at its tile.
        Assert.Null(moved.GetAtTile(wide.Tile));
        moved.AddTiledObject(wide);
        // The x and y values match the layer's position plus the tile plus half the size: 2 + 1 +
        // 1 = 4 and 1 + 0 + 0.5 = 1.5.
        Assert.Equal(new Vector3(4f, 1.5f, 1.5f), wide.transform.position);
        Assert.Same(wide, moved.GetAtTile(wide.Tile));
        Assert.Equal(new[] { wide }, Layer.GetCloseTiledObjects(wide, moved, null));

        TiledObject bottom = Find("Ladder", Tags.LadderBottomWood), top = Find("Ladder", Tags.LadderTopWood);
        // Each ladder end finds the other end, 2 higher or lower. The platform nodes lie one
        // further up above the top and at the foot below the bottom.
        Assert.Equal(new Vector3(4.5f, 2.5f, 0.75f), Layer.GetLadderTop(bottom).Position);
        Assert.Equal(new Vector3(4.5f, 0.5f, 0.75f), Layer.GetLadderBottom(top).Position);
        Assert.Equal(new Vector3(4.5f, 3.5f, 1.25f), Layer.GetTopPlatformNode(bottom).Position);
        Assert.Equal(new Vector3(4.5f, 0.5f, 0.25f), Layer.GetBelowPlatformNode(top).Position);
        TiledObject stairs = GameObject.Find("Stairs1m").GetComponent<TiledObject>();
        // The one-metre stairs lead from their top node at x 0.5 down to their lower node at x
        // 2.5.
        Assert.Equal(new Vector3(0.5f, 1.5f, 0.75f), Layer.GetTopPlatformNodeForStair(stairs).Position);
        Assert.Equal(new Vector3(2.5f, 0.5f, 0.75f), Layer.GetBelowPlatformNodeForStair(stairs).Position);

        // Colliders for play replace the ones the AI grid was built with.
        BoxCollider platform = GameObject.Find("Ledge").GetComponent<BoxCollider>();
        // The ledge's play collider is one unit, centred. The stairs lose the collider under Steps
        // and keep a trigger on their root.
        Assert.Equal(Vector3.one, platform.size);
        Assert.Equal(Vector3.zero, platform.center);
        Assert.Null(stairs.transform.Find("Steps").GetComponent<BoxCollider>());
        Assert.True(stairs.GetComponent<BoxCollider>().isTrigger);
    }

    [Fact]
    public void PathsClimbLaddersAndStairsButGoNotThroughBlocksNorGaps()
    {
        // A collider at the scene's root that is no tile: the grid leaves it out.
        new GameObject("Rock").AddComponent<BoxCollider>().transform.position = new Vector3(15.5f, 0.5f, 0.25f);
        PathFinder finder = StartOffline().PathFinder;
        // This route from the floor up to the upper platform climbs the ladder and ends exactly at
        // the asked point.
        PathFinder.PathPoint[] up = finder.FindPathPoints(new Vector3(2.5f, 0.5f, 0.25f), new Vector3(5.5f, 3.5f, 1.25f));
        Assert.Contains(up, p => p.Node.HasLadder());
        Assert.Equal(new Vector3(5.5f, 3.5f, 1.25f), up[up.Length - 1].Point);
        Assert.Contains(finder.FindPathPoints(new Vector3(3.5f, 0.5f, 0.25f), new Vector3(0.5f, 1.5f, 0.25f)), p => p.Node.HasStair());

        // The Block stops this upper route. DestroyImmediate removes the Block without running a
        // frame, and the same finder then finds a way, so blocking is checked when a path is asked
        // for.
        Assert.Null(finder.FindPathPoints(new Vector3(3.5f, 3.5f, 1.25f), new Vector3(7.5f, 3.5f, 1.25f)));
        Object.DestroyImmediate(GameObject.Find("Block"));
        Assert.NotNull(finder.FindPathPoints(new Vector3(3.5f, 3.5f, 1.25f), new Vector3(7.5f, 3.5f, 1.25f)));
        // No path reaches x 17.5 along the floor; this is the gap case.
        Assert.Null(finder.FindPathPoints(new Vector3(3.5f, 0.5f, 0.25f), new Vector3(17.5f, 0.5f, 0.25f)));
    }

    [Fact]
    public void PathsTakeTheCheaperWayToANodeFoundFirstTheDearerWay()
    {
        // A step on the floor at the ladder's foot: the way diagonally onto it and across to the ladder (34) is found first, the way across, along the floor and up the ladder (30) after.
        LevelScene.Build();
        TiledObject step = new GameObject("Step").AddComponent<TiledObject>();
        step.tag = Tags.PlatformStone1m1m;
        step.Tile = new Vector3(4f, 1f, 0f);
        step.Size = Vector3.one;
        GameObject.Find("Platforms").GetComponent<Layer>().AddTiledObject(step);
        // The added step changes the scene, so the colliders are prepared again and the grid
        // rebuilt before the match starts.
        Level.PrepareSceneCollidersForAIGrid();
        Map.Instance.GetComponent<Grid>().BuildMap();
        Host.Frames(3);
        PathFinder.PathPoint[] path = Game.Instance.ActiveUnit.PathFinder.FindPathPoints(new Vector3(3.5f, 0.5f, 0.25f), new Vector3(4.5f, 1.5f, 0.75f));
        // The path is floor, foot of the ladder, then up. This is the cheaper way (30), even
        // though the dearer way over the step (34) reaches that node first.
        Assert.Equal(new[] { new Vector3(3.5f, 0.5f, 0.75f), new Vector3(4.5f, 0.5f, 0.75f), new Vector3(4.5f, 1.5f, 0.75f) }, path.Select(p => p.Node.Position));
    }

    [Fact]
    public void LeversLinkTheNodesTheyStandOnToTheirPlatform()
    {
        PathFinder finder = StartOffline().PathFinder;
        Lever lever = GameObject.Find("Lever").GetComponent<Lever>();
        // There are two lever nodes. Both stand at x 13.5, link to the one Lever, and lead to the
        // platform at x 16.5.
        Assert.Equal(2, finder.LeverLinks.Count);
        foreach (Node node in finder.LeverLinks.Keys)
        {
            Assert.Same(lever, finder.LeverLinks[node]);
            Assert.Equal(13.5f, node.Position.x);
            Assert.Equal(16.5f, finder.LeverTargets[node].Position.x);
            Assert.True(finder.HasLeverAtNode(node));
        }
    }
}
