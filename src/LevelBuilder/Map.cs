/*
 * Holds level-wide map data: a static current instance, the tile dimensions used for bounds checks
 * and clamping, and the spawn points for each side.
 */
using TiledObjects;
using UnityEngine;

namespace LevelBuilder
{
    public class Map : MonoBehaviour
    {
        public static Map Instance = null;
        public static Map GetInstance()
        {
            // Falls back to a scene search when no map has run Awake or OnEnable, or after the
            // last one was disabled.
            if (Instance == null)
            {
                Instance = FindObjectOfType<Map>();
            }
            return Instance;
        }

        public Vector2 Dim = new Vector2(10, 10);

        public void Touch()
        {
        }

	public int LayersCount
	{
	    get
	    {
		// Counts every Layer component under the map, including nested ones.
		return transform.GetComponentsInChildren<Layer>().Length;
	    }
	}

        public int GridOffset;

        void OnEnable()
        {
            Instance = this;
        }
        void OnDisable()
        {
            Instance = null;
        }

        /// <summary>
        /// Only x and y are checked against Dim; z is not bounded.
        /// </summary>
        public bool IsInside(TiledObject to)
        {
            return to.Tile.x >= 0 && to.Tile.x < Dim.x &&
                to.Tile.y >= 0 && to.Tile.y < Dim.y;
        }

        /// <summary>
        /// With Dim (10,10), tile (12,-3,5) becomes (9,0,5); z is left unchanged.
        /// </summary>
        public void ClampOnMap(ref Vector3 tile)
        {
            tile.x = Mathf.Clamp(tile.x, 0, Dim.x - 1);
            tile.y = Mathf.Clamp(tile.y, 0, Dim.y - 1);
        }
        private void ClampOnMap(TiledObject to)
        {
            ClampOnMap(ref to.Tile);
        }

        public GameObject[] SpawnPoints;
        public GameObject this[int index]
        {
            get { return SpawnPoints[index]; }
        }
        /// <summary>
        /// Side 0 uses spawn point 0 and every other side uses 1; the enemy always gets the other
        /// one.
        /// </summary>
        public GameObject GetSpawnPointForLocalPlayer( int side )
        {
            return SpawnPoints[side == 0 ? 0 : 1];
        }
        public GameObject GetSpawnPointForEnemyPlayer( int side )
        {
            return SpawnPoints[(side == 0 ? 1 : 0)];
        }
        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Scans every TiledObject in the scene, and the last match in search order is returned
        /// when several share the position.
        /// </summary>
        public static TiledObject GetTiledObjectAt(Vector3 position)
        {
            TiledObject[] tiledObjects = FindObjectsOfType<TiledObject>();
            TiledObject to = null;
            foreach (TiledObject item in tiledObjects)
            {
                if (item.transform.position == position)
                {
                    to = item;
                }
            }
            return to;
        }
    }
}
