/*
 * Builds and queries a 3D occupancy grid for the AI by raycasting against the level's physics
 * colliders. BuildMap runs from Awake. It sizes the grid from the Platforms layer, then probes
 * every cell with a short downward ray and stores a Node wherever something other than a trigger
 * is hit. Depth is sampled in half-unit slices, so world z maps to index z*2, while x and y map
 * one to one. Lookups turn world positions into indices and return a Node only when it still holds
 * a tiled object of the wanted kind.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Universal.Common;
using Universal.Math;
using GamePlay;
using LevelBuilder;
using TiledObjects;
using Universal.Core;
using Layer = LevelBuilder.Layer;
using Random = UnityEngine.Random;

namespace AI
{
    public class Grid : MonoBehaviour
    {
        /// <summary>
        /// Number of cells where BuildMap created a Node; it is reset to zero at the start of each
        /// build.
        /// </summary>
        public int ActualSize { get; private set; }

        /// <summary>
        /// Indexed [x, y, z], with z counting half-unit depth slices; cells where nothing was hit
        /// stay null.
        /// </summary>
        internal Node[,,] AIMap = null;
        /// <summary>
        /// Static, so every Grid shares it; the 80-cube default holds only until
        /// CalculateTightFitGridSize overwrites it on each build.
        /// </summary>
        public static Vector3 GRID_SIZE = new Vector3(80,80,80);
          
        /// <summary>
        /// Map layer count minus one for each of the current level's Fences and Towers collections
        /// that is non-null.
        /// </summary>
        private int GetAILayersCount()
        {
            int layers = Map.Instance.LayersCount;
            if (Game.Instance.CurrentLevel.Fences != null) layers--;
            if (Game.Instance.CurrentLevel.Towers != null) layers--;
            return layers;
        }

        /// <summary>
        /// Depth is doubled because slices are half a unit apart, and one extra cell is added on
        /// every axis; a platforms size of (10, 6, 3) gives (11, 7, 7).
        /// </summary>
        private void CalculateTightFitGridSize()
        {
            Layer platforms = Map.Instance.transform.SeekComponent <Layer>("Platforms");
            GRID_SIZE = platforms.Size;
            GRID_SIZE.z *= 2;
            GRID_SIZE.x += 1;
            GRID_SIZE.y += 1;
            GRID_SIZE.z += 1;
        }

        public void BuildMap()
        {
            CalculateTightFitGridSize();
            // Restarting the Node ID counter makes IDs run from zero for each build, in fill
            // order: depth, then row, then column.
            Node.gID = 0;
            ActualSize = 0;
            AIMap = new Node[(int)GRID_SIZE.x, (int)GRID_SIZE.y, (int)GRID_SIZE.z];

            // Mask of every physics layer except Triggers, so trigger volumes never create nodes.
            int layerMask = 1 << LayerMask.NameToLayer("Triggers");
            layerMask = ~layerMask;

            Ray ray = new Ray();
            RaycastHit[] hitPoints;
            List<TiledObject> tiledObjects = new List<TiledObject>();

            for (int depth = 0; depth < GRID_SIZE.z; ++depth)
            {
                // Centre of the slice: depth 0 samples z 0.25 and depth 1 samples z 0.75.
                float worldDepth = 0.25f + depth * 0.5f;

                for (int row = 0; row < GRID_SIZE.y; ++row)
                {
                    for (int column = 0; column < GRID_SIZE.x; ++column)
                    {
                        // The ray starts 0.9 above the cell floor at the cell's x centre and ends
                        // at the floor; for column 3, row 2, depth 1 it runs from (3.5, 2.9, 0.75)
                        // to (3.5, 2.0, 0.75).
                        Vector3 top = new Vector3(column + 0.5f, row + 0.9f, worldDepth);
                        Vector3 bottom = top + Vector3.down * 0.9f;

                        ray.origin = top;
                        ray.direction = bottom - top;

                        hitPoints = Physics.RaycastAll(ray, Vector3.Magnitude(bottom - top), layerMask);
                        if (hitPoints.Length != 0)
                        {
                            tiledObjects.Clear();
                            TiledObject to = null;
                            for (int hit = 0; hit < hitPoints.Length; ++hit)
                            {
                                // The hit collider may sit on a child object, so the parent is
                                // tried next. If neither has a TiledObject, a null entry is still
                                // added, and HasATiledObject later treats such a node as empty.
                                to = hitPoints[hit].transform.GetComponent<TiledObject>();
                                if(to == null)
                                {
                                    Transform parent = hitPoints[hit].transform.parent;
                                    if (parent != null)
                                        to = parent.GetComponent<TiledObject>();
                                }
                                tiledObjects.Add(to);
                            }

                            if (tiledObjects.Count > 0)
                            {
                                // The node position is the cell centre, (3.5, 2.5, 0.75) for the
                                // example above.
                                Node node = new Node(tiledObjects, new Vector3(top.x, row + 0.5f, worldDepth), new Vector3i(column, row, depth));
                                AIMap[column, row, depth] = node;
                                ActualSize++;
                            }
                        }
                    }
                }
            }           
        }

        public int RowSize
        {
            get { return (int)GRID_SIZE.x; }
        }
        public int ColSize
        {
            get { return (int)GRID_SIZE.y; }
        }
        public int NoDepthSlices
        {
            get { return (int)GRID_SIZE.z; }
        }

        public List<string> DisallowedTags;
        public List<string> IgnoreTags;

        public TiledObject IsBlockAt(Vector3 at)
        {
            return Game.Instance.CurrentLevel.Blocks.Contains3D(at);            
        }
        public TiledObject IsPropAt(Vector3 at)
        {
            return Game.Instance.CurrentLevel.Props.Contains3D(at);            
        }

        /// <summary>
        /// Returns the node at the position only when one of its objects carries a platform tag;
        /// the stair and ladder variants below work the same way.
        /// </summary>
        public Node IsPlatformAt(Vector3 at)
        {
            Node node = GetNodeAtWorldPosition(at);
            if (node != null && node.HasPlatform())
            {
                return node;
            }
            return null;
        }
        public Node IsStairsAt(Vector3 at)
        {
            Node node = GetNodeAtWorldPosition(at);
            if (node != null && node.HasStair())
            {
                return node;
            }
            return null;
        }
        public Node IsLadderAt(Vector3 at)
        {
            Node node = GetNodeAtWorldPosition(at);
            if (node != null && node.HasLadder())
            {
                return node;
            }
            return null;
        }

        public Node GetNodeAtWorldPosition(Vector3 at)
        {
            // World z is divided by the half-unit slice width and truncated, so z 0.75 lands in
            // slice 1, and x 3.5, y 2.5 land in column 3, row 2.
            int depth = (int)(at.z / 0.5f);
            if (
                depth >= 0 && depth < NoDepthSlices &&
                ((int)at.y).WithinRange(0, GRID_SIZE.y - 1) &&
                ((int)at.x).WithinRange(0, GRID_SIZE.x - 1))
            {
                Node node = AIMap[(int)at.x, (int)at.y, depth];
                // A node whose tiled objects are all null counts as empty and yields null.
                if (node == null || !node.HasATiledObject())
                    return null;

                return node;
            }
            return null;
        }
        public Node GetStairNodeAtWorldPosition(Vector3 at)
        {
            Node node = GetNodeAtWorldPosition(at);            
            
            //special treatment for STAIRS AI
            if (node == null)
            {
                // When the exact spot is empty, up to four nearby points are probed in turn:
                // z+0.25, then z-0.25, then half a unit left and up at z+0.25 and at z-0.25. The
                // first node found wins.
                at.z += 0.25f;
                node = GetNodeAtWorldPosition(at);
                if (node == null)
                {
                    at.z -= 0.5f;
                    node = GetNodeAtWorldPosition(at);
                }
                if (node == null)
                {
                    at.z += 0.5f;
                    at.x -= 0.5f;
                    at.y += 0.5f;                    
                    node = GetNodeAtWorldPosition(at);

                    if (node == null)
                    {
                        at.z -= 0.5f;
                        node = GetNodeAtWorldPosition(at);
                    }                    
                }
            }            
            return node;
        }

        public Node GetNeighborNode(Node node, Vector3i Direction)
        {
            // Goes through the bounds-checked int indexer, so stepping off the grid gives null
            // instead of an array exception.
            Vector3i index = node.Index + Direction;
            return this[index.x,index.y,index.z];
        }
        public float GetMinimumZ(Vector2 at)
        {
            // Stays float.MaxValue when no slice at this x, y has a node.
            float minZ = float.MaxValue;
            for (int z = 0; z < NoDepthSlices; z++)
            {
                // With float coordinates this binds to the unchecked float indexer, so at must
                // already lie inside the grid.
                Node node = this[at.x, at.y, z];
                if (node != null)
                {
                    if (node.Position.z < minZ) minZ = node.Position.z;
                }
            }
            return minZ;
        }

        void Awake()
        {
            BuildMap();
        }        

        /// <summary>
        /// Arguments are (y, x); RowSize bounds x and ColSize bounds y.
        /// </summary>
        public bool IsInsideGrid2D(int y, int x)
        {
            return (x >= 0 && x < RowSize && y >= 0 && y < ColSize);
        }
        public bool IsInsideGrid2D(Vector3 p)
        {
            return (p.x >= 0 && p.x < RowSize && p.y >= 0 && p.y < ColSize);
        }

        public Node this[int x, int y, int z]
        {
            get
            {
                if (((float)x).WithinRangeExactly(0,GRID_SIZE.x) &&
                    ((float)y).WithinRangeExactly(0, GRID_SIZE.y) &&
                    ((float)z).WithinRangeExactly(0, GRID_SIZE.z))
                    return AIMap[x, y, z];
                return null;
            }
        }
        public Node this[float x, float y, float z]
        {
            // Truncates each coordinate and indexes AIMap directly, so out-of-range values throw
            // IndexOutOfRangeException; the Vector3 indexer below behaves the same.
            get { return AIMap[(int)x, (int)y, (int)z]; }
        }
        public Node this[Vector3 tile]
        {
            get { return AIMap[(int)tile.x, (int)tile.y, (int)tile.z]; }
        }
        /// <summary>
        /// Inverts a node position back to grid indices: (3.5, 2.5, 0.75) gives (3, 2, 1).
        /// </summary>
        public Vector3 IndexFrom(Node node)
        {
            return new Vector3(node.Position.x - 0.5f, node.Position.y - 0.5f, (int)((node.Position.z - 0.25f) / 0.5f));
        }
    }
}
