/*
 * Integer counterpart of Vector3, with unit steps, componentwise addition and negation, and an
 * implicit conversion so values pass straight to Unity calls that take a Vector3.
 */
using UnityEngine;

namespace Universal.Math
{
    public struct Vector3i
    {
        public int x;
        public int y;
        public int z;

        public Vector3i(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3i up { get { return new Vector3i(0, 1, 0); } }
        public static Vector3i down { get { return new Vector3i(0, -1, 0); } }
        public static Vector3i right { get { return new Vector3i(1, 0, 0); } }
        public static Vector3i forward { get { return new Vector3i(0, 0, 1); } }

        public static Vector3i operator +(Vector3i a, Vector3i b)
        {
            return new Vector3i(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        /// <summary>
        /// Only unary minus is defined, so a - b converts both sides to Vector3 and gives a float
        /// Vector3, while a + (-b) stays integer.
        /// </summary>
        public static Vector3i operator -(Vector3i a)
        {
            return new Vector3i(-a.x, -a.y, -a.z);
        }

        public static implicit operator Vector3(Vector3i v)
        {
            return new Vector3(v.x, v.y, v.z);
        }
    }
}
