/*
 * Holds a Vector3's x, y and z as public fields, which JsonSerialization keeps; ToVector3 writes
 * them back into an existing vector through ref.
 */
using UnityEngine;

namespace LeopotamGroup.Serialization
{
    public struct SerializableVector
    {
        public float x;
        public float y;
        public float z;

        public SerializableVector(Vector3 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public void ToVector3(ref Vector3 dst)
        {
            dst.x = x;
            dst.y = y;
            dst.z = z;
        }
    }
}
