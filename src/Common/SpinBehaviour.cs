/*
 * Rotates the object each frame by DegreesPerSecond times the frame time, so the spin speed does
 * not depend on frame rate.
 */
using UnityEngine;

namespace Common
{
	public class SpinBehaviour : MonoBehaviour
	{
		public Vector3 DegreesPerSecond = new Vector3(0f, 180f, 0f);

		void Update()
		{
			Vector3 angles = DegreesPerSecond * Time.deltaTime;
			transform.Rotate(angles.x, angles.y, angles.z);
		}
	}
}
