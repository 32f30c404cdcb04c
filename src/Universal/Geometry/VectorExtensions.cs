/*
 * Vector3 helpers for grid-style moves: exact x/y equality, picking the first nonzero component,
 * flooring in place, detecting moves that change two or more axes, and a distance that sums
 * whole-unit steps per axis.
 */
using UnityEngine;

namespace Universal.Geometry
{
	public static class VectorExtensions
	{
		public static bool EqualsXY(this Vector3 v1, Vector3 v2)
		{
			return v1.x == v2.x && v1.y == v2.y;
		}
		
		public static float PickNonZero(this Vector3 v)
		{
			return v.x != 0 ? v.x :v.y != 0 ? v.y : v.z;
		}

        public static void Floor( ref Vector3 v )
        {
            v.x = Mathf.Floor(v.x);
            v.y = Mathf.Floor(v.y);
            v.z = Mathf.Floor(v.z);
        }

		/// <summary>
		/// Checks if move action is diagonal
		/// </summary>
		public static bool IsDiagonal(this Vector3 v1, Vector3 v2)
		{
			if(v1.x == v2.x && v1.y == v2.y || 
				v1.x == v2.x && v1.z == v2.z ||
					v1.z == v2.z && v1.y == v2.y) return false;
			
			return true;
		}

		public static float ManDistance(Vector3 a, Vector3 b)
		{
			// Each axis difference is truncated to an int before summing, so a=(0,0,0) and
			// b=(1.5,2.7,0) give 1+2+0=3.
			return (int)Mathf.Abs(a.y-b.y) + (int)Mathf.Abs(a.x-b.x) + (int)Mathf.Abs(a.z-b.z);
		}
	}
}
