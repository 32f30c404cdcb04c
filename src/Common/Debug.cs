/*
 * Wraps UnityEngine.Debug.DrawLine to draw rectangles, wire cubes and circles for debugging; when
 * no colour is given they draw in white.
 */
using UnityEngine;

namespace Common
{
    public static class Debug
    {
		/// <summary>
		/// The corners can be given in any order; min and max put them back in order, so (2,5) and
		/// (0,1) draw the same box as (0,1) and (2,5).
		/// </summary>
		public static void DrawRect(Vector2 A, Vector2 B, Color? color = null)
        {
			float minX = Mathf.Min(A.x, B.x);
			float maxX = Mathf.Max(A.x, B.x);
			float minY = Mathf.Min(A.y, B.y);
			float maxY = Mathf.Max(A.y, B.y);

			if(!color.HasValue)
				color = Color.white;

			// DrawRect whole
			UnityEngine.Debug.DrawLine(new Vector3(minX, minY), new Vector3(minX, maxY), color.Value);
			UnityEngine.Debug.DrawLine(new Vector3(minX, maxY), new Vector3(maxX, maxY), color.Value);
			UnityEngine.Debug.DrawLine(new Vector3(maxX, maxY), new Vector3(maxX, minY), color.Value);
			UnityEngine.Debug.DrawLine(new Vector3(maxX, minY), new Vector3(minX, minY), color.Value);
        }
		
		/// <summary>
		/// size is the full side length, so center (0,0) with size 2 gives corners (-1,-1) and
		/// (1,1).
		/// </summary>
		public static void DrawRect(Vector2 center, float size, Color? color = null)
		{
			Vector2 A = new Vector2(center.x - size / 2, center.y - size / 2);
			Vector2 B = new Vector2(center.x + size / 2, center.y + size / 2);
			DrawRect(A, B, color);
		}

		public static void DrawWireCube(Vector3 center, Vector3 size, Color? color = null)
		{
			// p1 to p4 run around the face at the lowest z, and p5 to p8 are the same corners
			// moved forward by size.z.
			Vector3 p1 = center - size * 0.5f;										// The "corners" of the cube, world coordinates
			Vector3 p2 = p1 + Vector3.right * size.x;
			Vector3 p3 = p2 + Vector3.up * size.y;
			Vector3 p4 = p3 + Vector3.right * -size.x;

			Vector3 p5 = p1 + Vector3.forward * size.z;
			Vector3 p6 = p2 + Vector3.forward * size.z;
			Vector3 p7 = p3 + Vector3.forward * size.z;
			Vector3 p8 = p4 + Vector3.forward * size.z;

			if(!color.HasValue)
				color = Color.white;

			// Bottom lines
			UnityEngine.Debug.DrawLine(p1, p2, color.Value);
			UnityEngine.Debug.DrawLine(p2, p3, color.Value);
			UnityEngine.Debug.DrawLine(p3, p4, color.Value);
			UnityEngine.Debug.DrawLine(p4, p1, color.Value);
			
			// Top lines
			UnityEngine.Debug.DrawLine(p5, p6, color.Value);
			UnityEngine.Debug.DrawLine(p6, p7, color.Value);
			UnityEngine.Debug.DrawLine(p7, p8, color.Value);
			UnityEngine.Debug.DrawLine(p8, p5, color.Value);
			
			// Side lines
			UnityEngine.Debug.DrawLine(p1, p5, color.Value);
			UnityEngine.Debug.DrawLine(p2, p6, color.Value);
			UnityEngine.Debug.DrawLine(p3, p7, color.Value);
			UnityEngine.Debug.DrawLine(p4, p8, color.Value);
		}

		/// <summary>
		/// Draws a circle in steps of 0.2 degrees, about 1800 segments. The first pass only
		/// computes the start point, and the limit of 360.1 degrees lets the last segment close the
		/// ring.
		/// </summary>
		public static void Draw2DCircle(Vector2 center, float r, Color? color = null)
		{
			float x1=0, y1=0, x2=0, y2=0;

			if(!color.HasValue)
				color = Color.white;

			for (float theta = 0; theta < 360.1f * Mathf.Deg2Rad; theta += (0.2f*Mathf.Deg2Rad)) 
			{
				if (theta != 0)
				{
					x2 = x1;
					y2 = y1;
				}
				
				x1 = r * Mathf.Cos(theta) + center.x;
				y1 = r * Mathf.Sin(theta) + center.y;
				if (theta != 0)
					UnityEngine.Debug.DrawLine(new Vector3(x1, y1), new Vector3 (x2, y2), color.Value);
			}
		}
    }
}
