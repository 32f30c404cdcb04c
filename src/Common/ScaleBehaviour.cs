/*
 * Animates the local scale from whatever it is when the component is enabled toward TargetScale
 * over Duration seconds. Each enable restarts the animation.
 */
using UnityEngine;

namespace Common
{
	public class ScaleBehaviour : MonoBehaviour
	{
		public float Duration = 1f;
		public Vector3 TargetScale = Vector3.zero;

		private Vector3 _start;
		private float _time;

		void OnEnable()
		{
			_start = transform.localScale;
			_time = 0f;
		}

		void Update()
		{
			_time += Time.deltaTime;
			// Vector3.Lerp clamps the factor at 1, so the scale holds at TargetScale once Duration
			// has passed. A Duration of zero or less jumps there at once.
			transform.localScale = Vector3.Lerp(_start, TargetScale, Duration > 0f ? _time / Duration : 1f);
		}
	}
}
