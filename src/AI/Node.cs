/*
 * Represents one pathfinding cell: a snapshot of the tiled objects found in a grid cell, its world
 * position and grid index, and the F, G, H and parent fields a search writes into it. Identity is
 * a sequential ID from a static counter. Equality and hashing use only that ID, so a copy made
 * with the copy constructor matches its source. Tag queries scan the object array for the first
 * object whose tag passes a predicate, skipping null entries. Two comparers order nodes by cost,
 * and an equality comparer exposes ID equality to collections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Universal.Math;
using TiledObjects;
using Object = System.Object;
using Universal.Core;

namespace AI 
{
    public class Node : NullableCheck
    {
        /// <summary>
        /// Next ID to hand out; Grid.BuildMap resets it to zero before creating nodes.
        /// </summary>
        public static int gID = 0;

        public int ID { get; private set; }
        public const int AVAILABLE = -1;
        public const int NOTAVAILABLE = 0;

        public TiledObject[] TiledObjects;
        
        public Vector3 Position { get; private set; }
        public Vector3i Index { get; private set; }
                
        /// <summary>
        /// Search costs, zero until something assigns them; ToString prints them.
        /// </summary>
        public float F;
        public float H;        
        public float G;

        public Node parent;
        
        /// <summary>
        /// The initializer also runs for the copy constructor, so a copy starts AVAILABLE.
        /// </summary>
        public int CellValue = AVAILABLE;
        public Node(ICollection<TiledObject> tos, Vector3 position, Vector3i index)
        {
            CloneTiledObjects(tos);
            CellValue = AVAILABLE;
            Position = position;
            Index = index;
            ID = gID++;
        }
        /// <summary>
        /// Copies the ID, position and index, and puts the same objects into a new array; F, G, H
        /// and parent are not copied. A source with no live object only logs a warning and is still
        /// copied.
        /// </summary>
        public Node(Node clone)
        {
            if (!clone.HasATiledObject())
            {
                Debug.LogWarning("Trying to clone a node for destructed tiled object");
            }
            CloneTiledObjects(clone.TiledObjects);
            ID = clone.ID;            
            Position = clone.Position;
            Index = clone.Index;
        }

        /// <summary>
        /// True for a null or empty array. Null entries are skipped, so only present objects must
        /// satisfy the constraint.
        /// </summary>
        public bool IsTrueForAll(Predicate<string> constraint)
        {
            if (TiledObjects != null && TiledObjects.Length > 0)
            {
                for (int i = 0; i < TiledObjects.Length; i++)
                {
                    if (TiledObjects[i] != null && !constraint(TiledObjects[i].tag))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the first non-null object whose tag passes, or null; every tag helper below goes
        /// through this.
        /// </summary>
        public TiledObject Has(Predicate<string> constraint)
        {
            if (TiledObjects != null && TiledObjects.Length > 0)
            {
                for (int i = 0; i < TiledObjects.Length; i++)
                {
                    if (TiledObjects[i] != null && constraint(TiledObjects[i].tag))
                        return TiledObjects[i];
                }
            }
            return null;
        }
        /// <summary>
        /// False when every entry is null, which Grid uses to treat the cell as empty.
        /// </summary>
        public bool HasATiledObject()
        {
            if (TiledObjects != null && TiledObjects.Length > 0)
            {
                for (int i = 0; i < TiledObjects.Length; i++)
                {
                    if (TiledObjects[i] != null)
                        return true;
                }
            }
            return false;            
        }

        public bool HasPlatform()
        {
            return Has(s => { return Tags.IsPlatform(s); }) != null;
        }
        public bool HasLadder()
        {
            return Has(s => { return Tags.IsLadder(s); }) != null;
        }
        public TiledObject GetLadder()
        {
            return Has(s => { return Tags.IsLadder(s); });
        }
        public TiledObject GetLadderBottom()
        {
            return Has(s => { return Tags.IsLadderBottom(s); });
        }
        public TiledObject GetLadderTop()
        {
            return Has(s => { return Tags.IsLadderTop(s); });
        }

        public TiledObject GetPlatform()
        {
            return Has(s => { return Tags.IsPlatform(s); });
        }
        public TiledObject GetStairs()
        {
            return Has(s => { return Tags.IsStairs(s); });
        }

        public bool HasLadderBottom()
        {
            return Has(s => { return Tags.IsLadderBottom(s); }) != null;
        }
        public bool HasLadderTop()
        {
            return Has(s => { return Tags.IsLadderTop(s); }) != null;
        }
        public bool HasStair()
        {
            return Has(s => { return Tags.IsStairs(s); }) != null;
        }

        public bool HasStair1m()
        {
            return Has(s => { return Tags.IsStairs1M(s); }) != null;
        }
        public bool HasStair2m()
        {
            return Has(s => { return Tags.IsStairs2M(s); }) != null;
        }

        public bool IsAvailable()
        {
            return CellValue == AVAILABLE;
        }

        private void CloneTiledObjects(ICollection<TiledObject> tos)
        {
            if (tos != null)
            {
                // A new array is allocated, so later changes to the caller's collection do not
                // reach this node; a null collection leaves TiledObjects null.
                TiledObjects = new TiledObject[tos.Count];
                tos.CopyTo(TiledObjects,0);
            }
            else
                TiledObjects = null;
        }

        /// <summary>
        /// Compares IDs only; this overload takes a Node and does not override Equals(object).
        /// </summary>
        public bool Equals(Node obj)
        {
            return obj != null && obj.ID == ID;
        }

        public override string ToString()
        {
            return "[" + Position +"] (F, G, H) = (" + F + ", " + G + ", " + H + ")";            
        }
        public override int GetHashCode()
        {
            return ID;
        }       
    }

    public class HardComparer : IComparer<Node>
    {     
        /// <summary>
        /// Orders by F, then G, then H. When all three tie it still returns -1, so it never reports
        /// two nodes as equal, even a node compared with itself.
        /// </summary>
        public int Compare(Node a, Node b)
        {            
            if (a.F < b.F) return -1;
            if (a.F > b.F) return 1;
            if (a.G < b.G) return -1;
            if (a.G > b.G) return 1;
            if (a.H < b.H) return -1;
            if (a.H > b.H) return 1;
            return -1;
        }
    }
    public class MediumComparer : IComparer<Node>
    {
        /// <summary>
        /// Orders by F, then G; H is ignored, so nodes with equal F and G compare as 0.
        /// </summary>
        public int Compare(Node a, Node b)
        {            
            if (a.F < b.F) return -1;
            if (a.F > b.F) return 1;
            if (a.G < b.G) return -1;
            if (a.G > b.G) return 1;
            return 0;
        }
    }
    public class NodeEqualityComparer : IEqualityComparer<Node>
    {
        public bool Equals(Node x, Node y)
        {
            // Binds to Equals(Node), so equality is by ID; x must not be null.
            return x.Equals(y);
        }

        public int GetHashCode(Node obj)
        {
            return obj.GetHashCode();
        }
    }
}
