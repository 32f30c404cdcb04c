/*
 * Bobs the object about its starting local position by Amplitude × sin(elapsed time × Speed), so
 * by default at most 0.1 up or down.
 */
using UnityEngine;

namespace Common
{
	public class HoverBehaviour : MonoBehaviour
	{
		public float Amplitude = 0.1f;
		public float Speed = 2f;

		private Vector3 _start;
		private float _time;

		void Start()
		{
			_start = transform.localPosition;
		}

		void Update()
		{
			_time += Time.deltaTime;
			transform.localPosition = _start + Vector3.up * Amplitude * Mathf.Sin(_time * Speed);
		}
	}
}
