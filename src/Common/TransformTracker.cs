using UnityEngine;

namespace Common
{
	/// <summary>
	/// Records in DeltaPosition how far the object moved in world space since the previous Update;
	/// the first Update after Start gives the movement since Start.
	/// </summary>
	public class TransformTracker : MonoBehaviour
	{
		private Transform _cachedTransform;
		private Vector3 _prevPosition;
		public Vector3 DeltaPosition;

		void Start()
		{
			_cachedTransform = transform;
			_prevPosition = _cachedTransform.position;
		}

		void Update()
		{
			DeltaPosition = _cachedTransform.position - _prevPosition;
			_prevPosition = _cachedTransform.position;
		}
	}
}
