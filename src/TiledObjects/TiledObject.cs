/*
 * A behaviour placed on the level grid with a tile position and a size. It can test points against
 * its box and spawn itself onto the Layer above it.
 */
using LevelBuilder;
using UnityEngine;
using Universal.Core;

namespace TiledObjects
{
    public class TiledObject : BaseBehaviour
    {
        public Vector3 Tile;
        public Vector3 Size = Vector3.one;

        public bool Contains3D(Vector3 point)
        {
            Vector3 d = point - transform.position;
            // The box is centred on the position and includes its faces, and negative sizes count
            // as positive. For example, Size.x of 2 accepts any |dx| up to 1.
            return Mathf.Abs(d.x) <= Mathf.Abs(Size.x) / 2 && Mathf.Abs(d.y) <= Mathf.Abs(Size.y) / 2 && Mathf.Abs(d.z) <= Mathf.Abs(Size.z) / 2;
        }

        public void Spawn()
        {
            Layer.SpawnOnLayer(this, GetComponentInParent<Layer>());
        }
    }
}
