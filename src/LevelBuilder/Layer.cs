/*
 * Holds one level layer: a MonoBehaviour whose "Objects" child parents every TiledObject placed on
 * it. ResolveObjectRef finds or creates that child and must run before the child is used, so every
 * member that touches it calls it first. GetTiledObjects caches the child objects, and
 * AddTiledObject clears that cache. SpawnOnLayer turns an object's tile coordinates into a centred
 * world position relative to the layer. The static ladder and stair helpers query the AI.Grid on
 * Map.Instance and walk neighbouring nodes to find the ends of ladders and stairs and the
 * platforms beside them.
 */
using System;
using System.Collections.Generic;
using AI;
using Common.Types;
using TiledObjects;
using UnityEngine;
using Universal.Common;
using Universal.Geometry;
using Universal.Math;

namespace LevelBuilder
{
    public class Layer : MonoBehaviour
    {
        /// <summary>
        /// The "Objects" child that parents all tiled objects; set once by ResolveObjectRef.
        /// </summary>
        private GameObject _objectsGo = null;
        /// <summary>
        /// Cache of the children of _objectsGo; null means it must be rebuilt on the next
        /// GetTiledObjects call.
        /// </summary>
        private TiledObject[] _tiledObjects = null;
        /// <summary>
        /// Cached extent from Size; an all-zero value means not yet computed.
        /// </summary>
        private Vector3 _size = Vector3.zero;

        public int Depth
        {
            // The z position is cast to int, which truncates toward zero: -1.7 gives -1.
            get { return (int) transform.position.z; }
            set { transform.SetZ(value, true); }
        }

        /// <summary>
        /// Extent of the layer as the largest position plus size of its tiled objects on each axis,
        /// each rounded up. Objects at x 3.5 and 7.5 with width 1 give x = Ceil(8.5) = 9. It scans
        /// all TiledObjects under the layer, not only the cached list. It is cached once nonzero,
        /// so objects added later do not change it. While every axis stays at zero, it is
        /// recomputed on each read.
        /// </summary>
        public Vector3 Size
        {
            get
            {
                if (_size == Vector3.zero)
                {
                    TiledObject[] objectArray = transform.GetComponentsInChildren<TiledObject>();
                    foreach (TiledObject to in objectArray)
                    {
                        if (to != null)
                        {
                            if (to.transform.position.x + to.Size.x > _size.x)
                            {
                                _size.x = to.transform.position.x + to.Size.x;
                            }
                        }
                        if (to != null)
                        {
                            if (to.transform.position.y + to.Size.y > _size.y)
                            {
                                _size.y = to.transform.position.y + to.Size.y;
                            }
                        }
                        if (to != null)
                        {
                            if (to.transform.position.z + to.Size.z > _size.z)
                            {
                                _size.z = to.transform.position.z + to.Size.z;
                            }
                        }
                    }
                    _size.x = Mathf.Ceil(_size.x);
                    _size.y = Mathf.Ceil(_size.y);
                    _size.z = Mathf.Ceil(_size.z);
                }
                return _size;
            }
        }

        /// <summary>
        /// Toggles colliders on every TiledObject under the layer and on all of their children,
        /// using a fresh search rather than the cache.
        /// </summary>
        public void SetCollidersEnabled( bool value )
        {
            TiledObject[] tiledObjects = transform.GetComponentsInChildren<TiledObject>();
            foreach( TiledObject to in tiledObjects )
            {
                if( to != null )
                {
                    to.transform.EnableCollider( value );
                    to.transform.ApplyOnChildren( delegate( Transform t ){
                                t.EnableCollider( value ); } );
                }
            }
        }

        /// <summary>
        /// Places an object at its tile, offset by half its size so the object is centred in its
        /// cell, relative to the layer (or the world origin when no layer is given). A z size of
        /// 0.5 is treated as 1, so such objects sit at z + 0.5 like full-depth ones. Example: tile
        /// (2,3,0), size (1,1,0.5), layer at origin gives position (2.5,3.5,0.5).
        /// </summary>
        public static void SpawnOnLayer(TiledObject to, Layer containerLayer)
        {
            var toZSize = to.Size.z;
            if(toZSize == 0.5f)
            {
                toZSize = 1;
            }

            Vector3 containerLayerPosition = ( containerLayer == null ) ? Vector3.zero : containerLayer.transform.position;

            if( to != null )
            {
                var offset = new Vector3(to.Size.x / 2, to.Size.y / 2, toZSize / 2);
                to.transform.position = containerLayerPosition + new Vector3( to.Tile.x + offset.x, to.Tile.y + offset.y, to.Tile.z + offset.z );
            }
        }

        /// <summary>
        /// Creates a new layer under the current Map with a name one past the map's child count, so
        /// a map with two children gets "layer 3". The new layer's "Objects" child is set up
        /// immediately.
        /// </summary>
        public static Layer Instantiate()
        {
            Map map = Map.Instance;
            var go = new GameObject("layer " + (map.transform.childCount + 1));
            go.transform.parent = map.transform;
            go.transform.Reset(true, true);

            Layer layer = go.AddComponent<Layer>();

			layer.ResolveObjectRef();

            return layer;
        }

	/// <summary>
	/// Returns the first tiled object, in cached array order, whose volume contains the point, or
	/// null if none does.
	/// </summary>
	public TiledObject Contains3D(Vector3 point)
	{
	    TiledObject[] tiledObjects = GetTiledObjects();
	    foreach(TiledObject to in tiledObjects)
	    {
		if(to != null && to.Contains3D(point))
		{
		    return to;
		}
	    }
	    return null;
	}

        /// <summary>
        /// Safe to call repeatedly; once the child is known it returns at once. It reuses an
        /// existing "Objects" child before creating a new one, which keeps a second copy from being
        /// added.
        /// </summary>
        public void ResolveObjectRef()
        {
            if( _objectsGo != null )
            {
                return;
            }
            Transform objectsT = transform.SeekChild( "Objects" );
            if( objectsT != null )
            {
                _objectsGo = objectsT.gameObject;
            }
            if( _objectsGo == null )
            {
                _objectsGo = new GameObject( "Objects" );
                _objectsGo.transform.parent = this.transform;
                _objectsGo.transform.Reset(true, true);
            }
        }
        void OnEnable()
        {
            ResolveObjectRef();
        }
        /// <summary>
        /// The offset is passed by ref to VectorExtensions.Floor before it is added to every
        /// object's tile. Each object is then re-placed so its world position follows its new tile.
        /// </summary>
        public void OffsetTiledObjects(Vector3 offset)
        {
	    VectorExtensions.Floor(ref offset);
            TiledObject[] tiledObjects = GetTiledObjects();
            foreach(TiledObject to in tiledObjects)
            {
                if(to != null)
                {
                    to.Tile += offset;
                    Layer.SpawnOnLayer(to, this);
                }
            }
        }

        /// <summary>
        /// Reparents the object under "Objects", moves it to its tile and clears the cache, so the
        /// next GetTiledObjects call includes it.
        /// </summary>
        public void AddTiledObject(TiledObject to)
        {
            ResolveObjectRef();
            if( to != null )
            {
                to.transform.parent = _objectsGo.transform;
                Layer.SpawnOnLayer(to, this);
                _tiledObjects = null;
            }
        }

        /// <summary>
        /// The cached array is returned shared, not copied. Objects reparented or destroyed without
        /// going through AddTiledObject are not reflected until the cache is cleared.
        /// </summary>
        public TiledObject[] GetTiledObjects()
        {
            if( _tiledObjects == null )
            {
                ResolveObjectRef();
                _tiledObjects = _objectsGo.GetComponentsInChildren<TiledObject>();
            }
            return _tiledObjects;
        }

        /// <summary>
        /// Bypasses the cache and searches the "Objects" children on every call.
        /// </summary>
        public List<T> GetTiledObjectsIf<T>( Predicate<Transform> constraint )
        {
            ResolveObjectRef();
            return _objectsGo.transform.SeekChildrenIf<T>( constraint );
        }

        public List<T> GetTiledObjects<T>()
        {
            ResolveObjectRef();
            return _objectsGo.transform.SeekChildren<T>();
        }

        /// <summary>
        /// Uses Unity's Vector3 equality, which tolerates tiny float differences. The first object
        /// in array order with that tile wins.
        /// </summary>
        public TiledObject GetAtTile(Vector3 tile)
        {
            TiledObject[] tiledObjects = GetTiledObjects();
            foreach(TiledObject to in tiledObjects)
            {
                if(to != null && to.Tile == tile)
                {
                    return to;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches the object's world position, i.e. its centred spawn position, not its tile.
        /// </summary>
        public TiledObject GetAtWorldPos(Vector3 worldPos)
        {
            TiledObject[] tiledObjects = GetTiledObjects();
            foreach(TiledObject to in tiledObjects)
            {
                if(to != null && to.transform.position == worldPos)
                {
                    return to;
                }
            }
            return null;
        }

        public TiledObject GetContainerTiledObject(Vector3 worldPos)
        {
            TiledObject[] tiledObjects = GetTiledObjects();
            foreach( TiledObject to in tiledObjects )
            {
                if( to != null && to.Contains3D( worldPos ) )
                {
                    return to;
                }
            }
            return null;
        }
        /// <summary>
        /// Collects the ladder pieces stacked directly above the node 0.75 units behind the given
        /// bottom piece, stopping at the first node that is missing or has no ladder. It returns
        /// null, not an empty list, when no pieces are found or the piece is rotated about y. The
        /// start node itself is never added.
        /// </summary>
        public static List<TiledObject> GetLadders(TiledObject ladderBottom)
        {
            if( ladderBottom == null || ladderBottom.transform.localEulerAngles.y != 0)
                return null;

            AI.Grid grid = Map.Instance.GetComponent<AI.Grid>();
            List<TiledObject> ladders = null;
            // The 0.5 + 0.25 back step along world forward picks the grid node in front of the
            // ladder's face.
            AI.Node startNode = grid.GetNodeAtWorldPosition(ladderBottom.transform.position - Vector3.forward * (0.5f + 0.25f));
            Vector3i up = Vector3i.up;
            TiledObject ladder = null;

            if( startNode == null )
                return null;

            while(true)
            {
                AI.Node node = grid.GetNeighborNode(startNode, up);
                if( node != null )
                {
                    ladder = node.GetLadder();
                    if( ladder == null )
                        break;
                }
                else
                {
                    break;
                }

                if( ladders == null )
                    ladders = new List<TiledObject>();
                ladders.Add( ladder );
                // The offset grows from the fixed start node, so it probes 1, 2, 3… cells above
                // it.
                up.y++;
            }
            return ladders;
        }
        /// <summary>
        /// Finds the node whose ladder piece is tagged as a ladder top. It starts at the node one
        /// unit behind the piece along its own forward direction, then walks upward. It returns
        /// null if the column ends before a top is found.
        /// </summary>
        public static AI.Node GetLadderTop(TiledObject ladderPiece)
        {
            if( ladderPiece == null )
                return null;

            AI.Grid grid = Map.Instance.GetComponent<AI.Grid>();
            AI.Node startNode = grid.GetNodeAtWorldPosition(ladderPiece.transform.position
                                                         - (ladderPiece.transform.TransformDirection(Vector3.forward)));

            if( startNode == null )
                return null;
            if( startNode.HasLadderTop() )
            {
                return startNode;
            }
            Vector3i up = Vector3i.up;
            AI.Node ladderTop = null;
            TiledObject ladder = null;

            while(ladderTop == null)
            {
                AI.Node node = grid.GetNeighborNode(startNode, up);
                if( node != null )
                {
                    ladder = node.GetLadder();
                    if( ladder == null )
                        break;
                }
                else
                {
                    break;
                }
                if( Tags.IsLadderTop( ladder.tag ) )
                {
                    ladderTop = node;
                }
                up.y++;
            }
            return ladderTop;
        }
        /// <summary>
        /// Mirror of GetLadderTop that walks downward until a piece tagged as a ladder bottom is
        /// found, returning null if the column ends first.
        /// </summary>
        public static AI.Node GetLadderBottom(TiledObject ladderPiece)
        {
            if( ladderPiece == null )
                return null;

            AI.Grid grid = Map.Instance.GetComponent<AI.Grid>();
            AI.Node startNode = grid.GetNodeAtWorldPosition(ladderPiece.transform.position
                                                         - (ladderPiece.transform.TransformDirection(Vector3.forward)));

            if( startNode == null )
                return null;
            if( startNode.HasLadderBottom() )
            {
                return startNode;
            }
            AI.Node node = null;
            Vector3i under = Vector3i.down;
            AI.Node ladderBottom = null;
            TiledObject ladder = null;

            while(ladderBottom == null)
            {
                node = grid.GetNeighborNode(startNode, under);
                if( node != null )
                {
                    ladder = node.GetLadder();
                    if( ladder == null )
                        break;
                }
                else
                {
                    break;
                }

                if( ladder != null
                 && Tags.IsLadderBottom( ladder.tag ) )
                {
                    ladderBottom = node;
                }
                under.y--;
            }
            return ladderBottom;
        }

        /// <summary>
        /// Platform the climber steps onto above the ladder: the cell one up and one forward in z
        /// from the ladder top.
        /// </summary>
        public static AI.Node GetTopPlatformNode( TiledObject ladderPiece )
        {
            if( ladderPiece == null )
                return null;

            AI.Grid grid = Map.Instance.GetComponent<AI.Grid>();

            AI.Node ladderTop = Layer.GetLadderTop( ladderPiece );
            if( ladderTop == null )
                return null;
            AI.Node platformNode = grid.GetNeighborNode( ladderTop, new Vector3i( 0, 1, 1 ) );
            return platformNode;
        }
        /// <summary>
        /// Platform at the foot of the ladder: the cell one step back in z at the ladder bottom's
        /// height.
        /// </summary>
        public static AI.Node GetBelowPlatformNode( TiledObject ladderPiece )
        {
            if( ladderPiece == null )
                return null;

            AI.Grid grid = Map.Instance.GetComponent<AI.Grid>();


            AI.Node ladderBottom = Layer.GetLadderBottom( ladderPiece );
            if( ladderBottom == null )
                return null;
            AI.Node platformNode = grid.GetNeighborNode( ladderBottom, new Vector3i( 0, 0, -1 ) );
            return platformNode;
        }
        /// <summary>
        /// Finds the node at the upper end of a stair piece. The sign of the piece's x scale
        /// selects the direction, so a mirrored stair (negative x scale) climbs toward +x instead
        /// of -x. Mathf.Sign returns 1 for zero. A 1 m stair leads one cell across and one up. A 2
        /// m stair first checks that cell for a platform. If that cell instead holds another 2 m
        /// stair, it steps once more using that stair's own orientation.
        /// </summary>
        public static AI.Node GetTopPlatformNodeForStair( TiledObject stairPiece )
        {
            if( stairPiece == null )
                return null;

            AI.Grid grid = Map.Instance.GetComponent<AI.Grid>();
            AI.Node targetNode = grid.GetStairNodeAtWorldPosition( stairPiece.transform.position );
            if(targetNode == null)
            {
                return null;
            }

            if( Tags.IsStairs1M( stairPiece.tag ) )
            {
                return grid.GetNeighborNode( targetNode, new Vector3i( -(int)Mathf.Sign(stairPiece.transform.localScale.x), 1, 0 ) );
            }
            else if( Tags.IsStairs2M( stairPiece.tag ) )
            {
                AI.Node node = grid.GetNeighborNode( targetNode, new Vector3i( -(int)Mathf.Sign(stairPiece.transform.localScale.x), 1, 0 ));
                if( node != null )
                {
                    TiledObject platform = node.GetPlatform();
                    if( platform != null )
                    {
                        return node;
                    }
                    else
                    {
                        TiledObject stairs = node.GetStairs();
                        if( stairs != null && Tags.IsStairs2M( stairs.tag ) )
                        {
                            return grid.GetNeighborNode( node, new Vector3i( -(int)Mathf.Sign(stairs.transform.localScale.x), 1, 0 ) );
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Lower end of a stair piece. A 1 m stair leads one cell across on the same level; with x
        /// scale 1 that is offset (1,0,0). A 2 m stair leads two cells across and one down, and
        /// only counts if that node has a platform.
        /// </summary>
        public static AI.Node GetBelowPlatformNodeForStair( TiledObject stairPiece )
        {
            if( stairPiece == null )
                return null;

            AI.Grid grid = Map.Instance.GetComponent<AI.Grid>();
            AI.Node targetNode = grid.GetStairNodeAtWorldPosition( stairPiece.transform.position );
            if(targetNode == null)
            {
                UnityEngine.Debug.Log(2);
                return null;
            }

            if( Tags.IsStairs1M( stairPiece.tag ) )
            {
                return grid.GetNeighborNode( targetNode, new Vector3i( (int)Mathf.Sign(stairPiece.transform.localScale.x), 0, 0 ) );
            }
            else if( Tags.IsStairs2M( stairPiece.tag ) )
            {
                AI.Node node = grid.GetNeighborNode( targetNode, new Vector3i( 2 * (int)Mathf.Sign(stairPiece.transform.localScale.x), -1, 0 ));
                if( node != null )
                {
                    TiledObject platform = node.GetPlatform();
                    if( platform != null )
                    {
                        return node;
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Appends to the given list every tiled object under the layer whose centre lies strictly
        /// closer than closeDistance to the given one, including that object itself if it is a
        /// child. A distance of 1.0 qualifies and 1.5 does not. The list is created only when
        /// something qualifies, so a null input stays null if nothing is close.
        /// </summary>
        public static List<TiledObject> GetCloseTiledObjects( TiledObject to, Layer layer, List<TiledObject> closeTos, float closeDistance = 1.5f )
        {
            if( layer == null || to == null )
                return closeTos;

            TiledObject[] tiledObjects = layer.transform.GetComponentsInChildren<TiledObject>();
            foreach( TiledObject item in tiledObjects )
            {
                if(Vector3.Distance( item.transform.position, to.transform.position ) < closeDistance )
                {
                    if( closeTos == null )
                        closeTos = new List<TiledObject>();
                    closeTos.Add( item );
                }
            }
            return closeTos;
        }
        public bool IsTileEmpty( TiledObject entity, Direction direction )
        {
            return true;
        }
        /// <summary>
        /// Returns a copy of the object's tile moved by offset along the direction, leaving the
        /// object untouched. Tile (3,4,0) moved Left by 2 gives (1,4,0). Any other direction
        /// returns the tile unchanged.
        /// </summary>
        public static Vector3 GetTilesFor( TiledObject movingObject, Direction direction, int offset )
        {
            Vector3 tilesFor = movingObject.Tile;
            switch( direction )
            {
                case Direction.Up:
                    tilesFor.y += offset;
                    break;

                case Direction.Down:
                    tilesFor.y -= offset;
                    break;

                case Direction.Left:
                    tilesFor.x -= offset;
                    break;

                case Direction.Right:
                    tilesFor.x += offset;
                    break;

                case Direction.Forward:
                    tilesFor.z += offset;
                    break;

                case Direction.Backward:
                    tilesFor.z -= offset;
                    break;

                default: break;
            }
            return tilesFor;
        }
    }
}
