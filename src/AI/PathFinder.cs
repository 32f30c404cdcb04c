/*
 * Runs an A* search over the grid's nodes to turn two world positions into an ordered array of
 * points for a unit to follow. SetupGrid runs from Start and must come before any search: it
 * fetches the Grid, sizes the open and closed arrays to it and builds the lever tables.
 * FindPathPoints calls FindPathNodes, which repeatedly expands the first node of the sorted open
 * list through NeighbourCheck. Candidate cells come from the stairs, ladder and platform
 * generators, are filtered by both IsWalkable overloads and are scored with H and C. The reached
 * node's parent chain is copied backwards into Path and adjusted by FixPathPoint, and parent links
 * on the used nodes are cleared for the next search.
 */
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

using UnityEngine;

using Universal.Core;
using Universal.Common;
using Universal.Patterns;
using Universal.Geometry;
using Universal.Math;
using GamePlay;
using TiledObjects;
using LevelBuilder;

namespace AI
{
    public class PathFinder : BaseBehaviour
    {
        /// <summary>
        /// Pairs a grid node with the world point to move to; Point starts as the node's position
        /// and FixPathPoint may shift its y or z.
        /// </summary>
        public struct PathPoint
        {
            public Node Node;
            public Vector3 Point;

            public void Set(Node node, Vector3 point)
            {
                this.Node = node;
                this.Point = point;
            }
        }

        #region Vars
        /// <summary>
        /// Keyed by each grid node that lies inside a lever and filled once by DetectLeverLinks;
        /// _leverTargets uses the same keys and holds the node at that lever's target platform,
        /// which may be null.
        /// </summary>
        protected Dictionary<Node, Lever> _leverLinks;
        protected Dictionary<Node, Node> _leverTargets;
        protected Grid _aiGrid;
        /// <summary>
        /// Both arrays are indexed by Node.ID and sized by Resize to the grid's ActualSize, so
        /// every ID must be below that size; a non-null slot means the node is closed or open in
        /// the current search.
        /// </summary>
        Node[] _closeList;
        Node[] _openList;
        /// <summary>
        /// The node built from the goal cell; H measures every new node against it.
        /// </summary>
        Node _endNode;
        /// <summary>
        /// Open set ordered by HardComparer, each node stored as both key and value; entry 0 is
        /// expanded next. SortedList keeps the order from insertion time, so a node whose F changes
        /// must be removed and added again.
        /// </summary>
        SortedList<Node, Node> _sortedOpenList;
        /// <summary>
        /// Negative values act as 0; see H.
        /// </summary>
        public int HeuristicAggression;
        /// <summary>
        /// Result of the last FindPathPoints call, also read by IsEmpty and HasNextPoint; null when
        /// no path was found.
        /// </summary>
        public PathPoint[] Path;
        #endregion

        #region Getter/Setter
        public Dictionary<Node, Lever> LeverLinks
        {
            get
            {
                return this._leverLinks;
            }
        }

        public Dictionary<Node, Node> LeverTargets
        {
            get
            {
                return this._leverTargets;
            }
        }

        #endregion

        #region methods
        /// <summary>
        /// Returns false without a lookup when the table is missing or empty or the node is null.
        /// </summary>
        public bool HasLeverAtNode(Node at)
        {
            if (this._leverLinks != null && this._leverLinks.Count > 0 && at != null)
                return this._leverLinks.ContainsKey(at);

            return false;
        }

        /// <summary>
        /// Visits each non-null node, depth slice by depth slice (z outermost), across
        /// Grid.GRID_SIZE in x and y.
        /// </summary>
        protected void ApplyOnMap(Action<Node> action)
        {
            for (int z = 0; z < this._aiGrid.NoDepthSlices; z++)
            {
                for (int x = 0; x < Grid.GRID_SIZE.x; x++)
                {
                    for (int y = 0; y < Grid.GRID_SIZE.y; y++)
                    {
                        Node node = this._aiGrid[x, y, z];
                        if (node != null)
                            action.Invoke(node);
                    }
                }
            }
        }

        /// <summary>
        /// Walks up the parent chain from node and splices out ancestors that share node's x and y
        /// and differ only in z. An ancestor is removed only if it has a parent, none of node, it
        /// or its parent has a ladder or stair, no prop sits at node, and it is on node's platform;
        /// the first ancestor that fails ends the walk.
        /// </summary>
        void CullRedundantNodes(Node node)
        {
            Node checkNode = node.parent;
            Node parentNode;
            bool stepIn = true;
            TiledObject platform = null, checkPlatform = null;

            while (checkNode != null && stepIn)
            {
                parentNode = checkNode.parent;
                stepIn = false;

                if (parentNode ? (checkNode.Position.x == node.Position.x) : false)
                {
                    if (checkNode.Position.y == node.Position.y)
                    {
                        if (!checkNode.HasLadder() && !checkNode.HasStair() && !node.HasLadder() && !node.HasStair() && !parentNode.HasLadder() && !parentNode.HasStair() && !this._aiGrid.IsPropAt(node.Position))
                        {
                            platform = node.GetPlatform();
                            checkPlatform = checkNode.GetPlatform();

                            if (platform == checkPlatform)
                            {
                                // Link node past checkNode, detach checkNode, then test the next
                                // ancestor.
                                node.parent = checkNode.parent;
                                checkNode.parent = null;
                                checkNode = parentNode;
                                stepIn = true;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds both lever tables once; later calls do nothing because _leverLinks is no longer
        /// null.
        /// </summary>
        void DetectLeverLinks()
        {
            if (this._leverLinks == null)
            {
                this._leverLinks = new Dictionary<Node, Lever>(new NodeEqualityComparer());
                this._leverTargets = new Dictionary<Node, Node>(new NodeEqualityComparer());

                int index = 0;
                Map.GetInstance().Touch();
                
                List<Lever> levers = Game.Instance.CurrentLevel.Props.GetTiledObjectsIf<Lever>(t => t.name == "Lever");
                if (levers != null)
                {
                    // A node is linked to the first lever whose 3D bounds contain its position;
                    // its target is the grid node at the lever's TargetPlatform world position.
                    this.ApplyOnMap(node =>
                    {
                        Lever lever = levers.Find(lev => lev.Contains3D(node.Position));
                        if (lever != null)
                        {
                            Node leverTarget = this._aiGrid.GetNodeAtWorldPosition(lever.TargetPlatform.transform.position);
                            if (leverTarget == null)
                                Debug.LogError("Error in level design. Unable to find target node of lever.");
                            index += 1;
                            // Dictionary.Add throws on a repeated key, so a node may be added only
                            // once. A missing target is still stored as null after the error is
                            // logged.
                            this._leverLinks.Add(node, lever);
                            this._leverTargets.Add(node, leverTarget);
                        }
                    });
                }
            }
        }

        public Grid Grid
        {
            get
            {
                return this._aiGrid;
            }
        }


        /// <summary>
        /// Returns the search's node for the goal, whose parent chain leads back to the start, or
        /// null when either position has no node or the open list runs out first.
        /// </summary>
        Node FindPathNodes(Vector3 start, Vector3 end)
        {
            // Clearing both arrays and the sorted list discards the previous search's state;
            // parent links are reset separately by ResetUsedNodes.
            Array.Clear(this._closeList, 0, this._closeList.Length);
            Array.Clear(this._openList, 0, this._openList.Length);
            this._sortedOpenList.Clear();

            Node startNode = this._aiGrid.GetNodeAtWorldPosition(start);
            if (startNode == null)
                return null;

            // The search stores G, H, F and parent on new Node instances built from the grid
            // nodes.
            Node startPoint = new Node(startNode);

            Node endNode = this._aiGrid.GetNodeAtWorldPosition(end);
            if (endNode == null)
                return null;

            Node endPoint = new Node(endNode);
            this._endNode = endPoint;

            Node currentPoint = null;
            bool done = false;

            this._sortedOpenList.Add(startPoint, startPoint);

            while (!done && this._sortedOpenList.Count > 0)
            {
                // Take the first entry in HardComparer order, move it from open to closed, and
                // stop once its position equals the goal's.
                currentPoint = this._sortedOpenList.Keys[0];
                this._sortedOpenList.RemoveAt(0);

                this._openList[currentPoint.ID] = null;
                this._closeList[currentPoint.ID] = currentPoint;

                if (currentPoint.Position.Equals(this._endNode.Position))
                    done = true;
                else
                    this.NeighbourCheck(currentPoint);
            }

            return done ? currentPoint : null;
        }

        /// <summary>
        /// Returns null when no path exists or when the returned node has no parent.
        /// </summary>
        public PathPoint[] FindPathPoints(Vector3 from, Vector3 to)
        {
            this.Path = null;

            Node lastPath = this.FindPathNodes(from, to);
            if (lastPath == null)
            {
                this.ResetUsedNodes();
                return this.Path;
            }

            Node checkNode = lastPath;
            int numOfPoints = 0;

            if (checkNode == null)
            {
                this.ResetUsedNodes();
                return this.Path;
            }

            // Counts links, not nodes, so the root of the chain (the start) is left out of Path.
            // Example: end → a → start gives numOfPoints 2.
            while (checkNode.parent != null)
            {
                numOfPoints++;
                checkNode = checkNode.parent;
            }

            if (numOfPoints == 0)
            {
                this.ResetUsedNodes();
                return null;
            }

            checkNode = lastPath;
            this.Path = new PathPoint[numOfPoints];

            // Fills Path from the back: with end → a → start, counter 0 writes end to index 1 and
            // counter 1 writes a to index 0. FixPathPoint at index reads Path[index + 1], which is
            // therefore already set.
            int counter = 0;
            int index = 0;
            while (counter < numOfPoints)
            {
                PathPoint point = new PathPoint();
                point.Set(checkNode, checkNode.Position);

                index = numOfPoints - 1 - counter;

                this.FixPathPoint(ref point, index);
                this.Path[index] = point;

                counter++;
                checkNode = checkNode.parent;
            }

            // Every exit path of this method clears parent links before returning.
            this.ResetUsedNodes();
            return this.Path;
        }

        /// <summary>
        /// Nulls the parent of each node still held in the closed or open arrays; the arrays
        /// themselves are cleared at the start of the next FindPathNodes.
        /// </summary>
        void ResetUsedNodes()
        {
            if (this._closeList != null)
            {
                for (int i = 0; i < this._closeList.Length; i++)
                    if (this._closeList[i] != null)
                        this._closeList[i].parent = null;
            }

            if (this._openList != null)
            {
                for (int i = 0; i < this._openList.Length; i++)
                    if (this._openList[i] != null)
                        this._openList[i].parent = null;
            }
        }

        /// <summary>
        /// Stair points are raised by half a unit. A platform point followed by a mid-ladder point
        /// (neither its bottom nor its top) takes that next point's z.
        /// </summary>
        void FixPathPoint(ref PathPoint pathPoint, int index)
        {
            TiledObject stairs = pathPoint.Node.GetStairs();
            if (stairs != null)
                pathPoint.Point.y += 0.5f;

            if (index + 1 < Path.Length && pathPoint.Node.HasPlatform() && this.Path[index + 1].Node.HasLadder() && this.Path[index + 1].Node.HasLadderBottom() == false && this.Path[index + 1].Node.HasLadderTop() == false)
                pathPoint.Point.z = this.Path[index + 1].Point.z;
        }

        /// <summary>
        /// True when node is a plain platform (no ladder or stair) whose position, lowered by half
        /// a unit, matches this object's x and y exactly; z is not compared.
        /// </summary>
        bool SkipInUnitPosition(Node node)
        {
            if (node.HasPlatform() && !node.HasLadder() && !node.HasStair())
            {
                Vector3 pos = node.Position - Vector3.up * 0.5f;
                return pos.x == this.CachedTransform.position.x && pos.y == this.CachedTransform.position.y;
            }

            return false;
        }

        /// <summary>
        /// Stairs offer left, right and the four xy diagonals; IsWalkable(from, to) later checks
        /// that a step follows the stair direction.
        /// </summary>
        protected virtual void GenerateStairsNodeNeighbours(Node fromNode, List<Vector3> neighbours)
        {
            neighbours.Add(fromNode.Position + UnityEngine.Vector3.right);
            neighbours.Add(fromNode.Position - UnityEngine.Vector3.right);
            neighbours.Add(fromNode.Position + new UnityEngine.Vector3(1f, 1f, 0f));
            neighbours.Add(fromNode.Position + new UnityEngine.Vector3(1f, -1f, 0f));
            neighbours.Add(fromNode.Position + new UnityEngine.Vector3(-1f, 1f, 0f));
            neighbours.Add(fromNode.Position + new UnityEngine.Vector3(-1f, -1f, 0f));
        }

        /// <summary>
        /// Ladders offer straight up and down, plus one point found by passing (0, 1, 1) through
        /// the ladder's transform, so its rotation and scale decide where that exit lands.
        /// GenerateNeighbours calls this only when HasLadder is true.
        /// </summary>
        protected virtual void GenerateLaddersNodeNeighbours(Node fromNode, List<Vector3> neighbours)
        {
            neighbours.Add(fromNode.Position + UnityEngine.Vector3.up);
            neighbours.Add(fromNode.Position - UnityEngine.Vector3.up);
            var ladder = fromNode.GetLadder();
            neighbours.Add(fromNode.Position + ladder.transform.TransformVector(new Vector3(0f, 1f, 1f)));
        }

        /// <summary>
        /// Blocked when there is no node in that direction. For a ladder platform turned more than
        /// one degree about y, the step is blocked if it points against the target's forward (dot
        /// &lt; 0), or at the source along the source's forward (dot &gt; 0). A turned target
        /// decides alone, without checking the source.
        /// </summary>
        bool IsPlatformBlocked(Node platformFromNode, Vector3i direction)
        {
            Node platformToNode = this._aiGrid.GetNeighborNode(platformFromNode, direction);
            if (platformToNode == null)
                return true;

            if (platformToNode.HasPlatform() && platformToNode.HasLadder())
            {
                TiledObject targetPlatform = platformToNode.GetLadder();
                if (Math.Abs(targetPlatform.transform.localEulerAngles.y) > 1)
                    return Vector3.Dot(direction, targetPlatform.transform.forward) < 0;
            }

            if (platformFromNode.HasPlatform() && platformFromNode.HasLadder())
            {
                TiledObject fromPlatform = platformFromNode.GetLadder();
                if (Math.Abs(fromPlatform.transform.localEulerAngles.y) > 1)
                    return Vector3.Dot(direction, fromPlatform.transform.forward) > 0;
            }

            return false;
        }

        /// <summary>
        /// Left and right depend on IsPlatformBlocked; half-unit depth steps are offered only when
        /// that neighbouring cell exists and has no stair. The other offsets are always added and
        /// filtered later; the (0, 0, ±0.5) entries can repeat the depth steps, and a repeat finds
        /// the node already open at equal cost, so nothing changes.
        /// </summary>
        protected virtual void GeneratePlatformsNodeNeighbours(Node fromNode, List<Vector3> neighbours)
        {
            if (!IsPlatformBlocked(fromNode, Vector3i.right))
                neighbours.Add(fromNode.Position + UnityEngine.Vector3.right);

            if (!IsPlatformBlocked(fromNode, -Vector3i.right))
                neighbours.Add(fromNode.Position - UnityEngine.Vector3.right);

            Node forwardNeighbor = this._aiGrid.GetNeighborNode(fromNode, Vector3i.forward);
            if (forwardNeighbor ? (!forwardNeighbor.HasStair()) : false)
                neighbours.Add(fromNode.Position + UnityEngine.Vector3.forward * 0.5f);

            Node backwardNeighbor = this._aiGrid.GetNeighborNode(fromNode, -Vector3i.forward);
            if (backwardNeighbor ? (!backwardNeighbor.HasStair()) : false)
                neighbours.Add(fromNode.Position - UnityEngine.Vector3.forward * 0.5f);

            neighbours.Add(fromNode.Position + new UnityEngine.Vector3(1f, 1f, 0f));
            neighbours.Add(fromNode.Position + new UnityEngine.Vector3(-1f, 1f, 0f));
            neighbours.Add(fromNode.Position + new UnityEngine.Vector3(1f, -1f, 0f));
            neighbours.Add(fromNode.Position + new UnityEngine.Vector3(-1f, -1f, 0f));
            neighbours.Add(fromNode.Position + new UnityEngine.Vector3(0f, -1f, 0.5f));
            neighbours.Add(fromNode.Position + new UnityEngine.Vector3(0f, -1f, -0.5f));
            neighbours.Add(fromNode.Position + new UnityEngine.Vector3(0f, 1f, -0.5f));
            neighbours.Add(fromNode.Position + new UnityEngine.Vector3(0f, 1f, 0.5f));
            neighbours.Add(fromNode.Position + new UnityEngine.Vector3(0f, 0f, -0.5f));
            neighbours.Add(fromNode.Position + new UnityEngine.Vector3(0f, 0f, 0.5f));
        }

        /// <summary>
        /// A node may be several kinds at once; the lists from each generator are then
        /// concatenated, duplicates included.
        /// </summary>
        void GenerateNeighbours(Node fromNode, List<Vector3> neighbours)
        {
            if (fromNode.HasStair())
                this.GenerateStairsNodeNeighbours(fromNode, neighbours);

            if (fromNode.HasLadder())
                this.GenerateLaddersNodeNeighbours(fromNode, neighbours);

            if (fromNode.HasPlatform())
                this.GeneratePlatformsNodeNeighbours(fromNode, neighbours);



        }

        /// <summary>
        /// A cell needs a tiled object and no block. With a ladder in the cell above, only ladder
        /// cells pass; otherwise the cell needs nothing above it, or a ladder of its own, and must
        /// report IsAvailable.
        /// </summary>
        bool IsWalkable(Node at)
        {
            if (at == null || !at.HasATiledObject() || this._aiGrid.IsBlockAt(at.Position) != null)
                return false;

            Node neighbour = this._aiGrid.GetNeighborNode(at, Vector3i.up);
            if (neighbour != null && neighbour.HasLadder())
                return at.HasLadder();

            bool topWalkable = neighbour == null || at.HasLadder();
            if (topWalkable && at.IsAvailable())
                return true;

            return false;
        }

        /// <summary>
        /// Skips each generated point with negative z, y outside ColSize, x outside RowSize, or no
        /// node; the rest go through IsWalkable and the closed check.
        /// </summary>
        void NeighbourCheck(Node fromNode)
        {
            Vector3 point;
            List<Vector3> neighbours = new List<Vector3>();

            this.GenerateNeighbours(fromNode, neighbours);

            for (int i = 0; i < neighbours.Count; i++)
            {
                point = neighbours[i];
                if (point.z < 0)
                    continue;

                if (point.y < 0 || point.y >= this._aiGrid.ColSize)
                    continue;

                if (point.x < 0 || point.x >= this._aiGrid.RowSize)
                    continue;

                if (this._aiGrid.GetNodeAtWorldPosition(point) != null)
                {
                    Node toNode = new Node(this._aiGrid.GetNodeAtWorldPosition(point));

                    if (!this.IsWalkable(fromNode, toNode))
                        continue;

                    if (this.IsInClosedList(toNode))
                        continue;

                    // New nodes get H toward the goal, G as the parent's G plus the step cost, and
                    // F = G + H. Example with aggression 0: parent G 20, a diagonal step of 24 and
                    // a goal 3 away in x and 1 in y give G 44, H 40, F 84.
                    if (!this.IsInOpenList(toNode))
                    {
                        Node newNode = new Node(toNode);
                        newNode.H = this.H(newNode, this._endNode);
                        newNode.G = this.C(newNode, fromNode) + fromNode.G;
                        newNode.F = newNode.H + newNode.G;
                        newNode.parent = fromNode;

                        this._openList[newNode.ID] = newNode;
                        this._sortedOpenList.Add(newNode, newNode);
                        continue;
                    }

                    Node openNode = this._openList[toNode.ID];

                    // Relaxation: if reaching the open node through fromNode is cheaper, its entry
                    // is removed, G and F are updated, and it is added back so the list is ordered
                    // by the new values.
                    float cost = this.C(fromNode, openNode);
                    if (fromNode.G + cost < openNode.G)
                    {
                        this._sortedOpenList.RemoveAt(this._sortedOpenList.IndexOfValue(openNode));
                        openNode.parent = fromNode;
                        openNode.G = fromNode.G + cost;
                        openNode.F = openNode.G + openNode.H;
                        this._sortedOpenList.Add(openNode, openNode);
                    }
                }
            }
        }

        /// <summary>
        /// Rules for one step, checked only after the target passes the single-cell IsWalkable.
        /// Stair direction is the sign of localScale.x: a step is rejected when its x change has
        /// the opposite sign, e.g. scale -1 with a step of +1 gives -1 &lt; 0.
        /// </summary>
        protected virtual bool IsWalkable(Node from, Node to)
        {
            if (!from.HasATiledObject() || !to.HasATiledObject())
                return false;

            if (this.IsWalkable(to))
            {
                // Diagonal from stairs: stairs to stairs pass unless their x scales have opposite
                // signs; stairs to a platform pass only upward at the same z.
                if (from.Position.IsDiagonal(to.Position))
                {
                    TiledObject stairs = from.GetStairs();
                    if (stairs != null)
                    {
                        TiledObject toStairs = to.GetStairs();
                        if (toStairs != null)
                        {
                            if (toStairs.transform.localScale.x * stairs.transform.localScale.x < 0)
                                return false;

                            return true;
                        }
                        else
                        {
                            TiledObject toPlatform = to.GetPlatform();
                            if (toPlatform != null)
                            {
                                if (to.Position.y > from.Position.y)
                                {
                                    if (from.Position.z == to.Position.z)
                                        return true;
                                }

                            }

                            return false;
                        }
                    }

                    // Diagonal onto stairs: never upward, never from an x inside the stairs'
                    // width, and only in the stairs' x direction.
                    TiledObject checkStairs = to.GetStairs();
                    TiledObject platform = from.GetPlatform();
                    if (checkStairs != null)
                    {
                        if (to.Position.y > from.Position.y)
                            return false;

                        if (from.Position.x.WithinRange(checkStairs.transform.position.x - checkStairs.Size.x * 0.5f, checkStairs.transform.position.x + checkStairs.Size.x * 0.5f))
                            return false;

                        Vector3 nextFixPoint = to.Position - from.Position;
                        if (checkStairs.transform.localScale.x * nextFixPoint.x < 0)
                            return false;

                        return true;
                    }

                    // Otherwise diagonals pass platform to platform, ladder to platform upward,
                    // and platform to ladder downward.
                    TiledObject toPlatform2 = to.GetPlatform();
                    if (platform != null && toPlatform2 != null)
                        return true;

                    TiledObject ladder = from.GetLadder();
                    if (ladder != null && toPlatform2 != null)
                    {
                        if (to.Position.y > from.Position.y)
                            return true;
                    }

                    TiledObject toLadder = to.GetLadder();
                    if (platform != null && toLadder != null)
                    {
                        if (from.Position.y > to.Position.y)
                            return true;
                    }

                    return false;
                }
                else
                {
                    // Straight steps: ladder to ladder always passes; platform to platform passes
                    // when neither end has stairs, and fails when one does and x is unchanged.
                    TiledObject fromLadder = from.GetLadder();
                    TiledObject toLadder = to.GetLadder();
                    if (fromLadder != null && toLadder != null)
                        return true;

                    TiledObject fromPlatform = from.GetPlatform();
                    TiledObject toPlatform = to.GetPlatform();
                    TiledObject toStairs = to.GetStairs();
                    TiledObject fromStairs = from.GetStairs();
                    if (fromPlatform != null && toPlatform != null)
                    {
                        if (fromStairs == null && toStairs == null)
                            return true;
                        else if (from.Position.x == to.Position.x)
                            return false;
                    }

                    // Leaving stairs needs the x change to agree with the stairs' scale sign; a
                    // zero x change gives 0 and passes.
                    if (fromStairs != null)
                    {
                        Vector3 fixPoint = to.Position - from.Position;
                        if (fromStairs.transform.localScale.x * fixPoint.x < 0)
                            return false;

                        return true;
                    }
                    else if (toStairs != null)
                    {
                        if (from.Position.x.WithinRange(toStairs.transform.position.x - toStairs.Size.x * 0.5f, toStairs.transform.position.x + toStairs.Size.x * 0.5f))
                            return false;

                        Vector3 nextFixPoint = from.Position - to.Position;
                        if (toStairs.transform.localScale.x * nextFixPoint.x < 0)
                            return false;

                        return true;
                    }

                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Manhattan distance over x, y and z times 10 * (1 + aggression). Example with aggression
        /// 2: 30 per unit, so gaps of 3 in x, 2 in y and 0.5 in z give 165. At 0 it equals the
        /// straight step cost; higher values make the search greedier.
        /// </summary>
        float H(Node a, Node b)
        {
            int aggression = this.HeuristicAggression < 0 ? 0 : this.HeuristicAggression;
            float heuristicCost = 10f + 10f * aggression;
            return Mathf.Abs(a.Position.y - b.Position.y) * heuristicCost + Mathf.Abs(a.Position.x - b.Position.x) * heuristicCost + Mathf.Abs(a.Position.z - b.Position.z) * heuristicCost;
        }

        /// <summary>
        /// Diagonal steps cost 24, all others 10, whatever their length.
        /// </summary>
        float C(Node a, Node b)
        {
            if (a.Position.IsDiagonal(b.Position))
                return 24f;

            return 10f;
        }

        /// <summary>
        /// Membership is by ID slot, so any Node with the same ID counts.
        /// </summary>
        bool IsInOpenList(Node node)
        {
            return (this._openList[node.ID] != null) ? true : false;
        }

        bool IsInClosedList(Node node)
        {
            return (this._closeList[node.ID] != null) ? true : false;
        }

        /// <summary>
        /// SortedList.Add throws when the comparer reports a key equal to one already present, so
        /// HardComparer must tell apart any two nodes open at once.
        /// </summary>
        void Resize(int size)
        {
            this._openList = new Node[size];
            this._closeList = new Node[size];
            this._sortedOpenList = new SortedList<Node, Node>(size / 2, new HardComparer());
        }

        /// <summary>
        /// Resize and DetectLeverLinks both read _aiGrid, so it must be set first.
        /// </summary>
        protected virtual void SetupGrid()
        {
            this._aiGrid = Map.Instance.GetComponent<Grid>();

            this.Resize(this._aiGrid.ActualSize);

            this.DetectLeverLinks();
        }

        void Start()
        {
            this.SetupGrid();
        }

        /// <summary>
        /// Also removes the path markers shown by PathViewer.
        /// </summary>
        public void ClearPath()
        {
            Path = null;
            PathViewer.Instance.RemoveBalls();
        }

        public bool IsEmpty
        {
            get
            {
                return Path == null || Path.Length == 0;
            }
        }

        /// <summary>
        /// Uses the active unit's NextPointIndex, not this object's; the indexed point must exist
        /// and have a node.
        /// </summary>
        public bool HasNextPoint()
        {
            if (this.IsEmpty == false && Game.Instance.ActiveUnit.NextPointIndex < this.Path.Length && Path[Game.Instance.ActiveUnit.NextPointIndex].Node != null)
                return true;

            return false;
        }
        #endregion

    }
}
