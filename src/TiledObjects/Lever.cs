using System;
using System.Collections;
using Common;
using LevelBuilder;
using Universal.Common;
using Universal.Patterns;
using UnityEngine;

namespace TiledObjects
{
	[Serializable]
	public class Lever : TiledObject
	{
		#region Properties
		/// <summary>
		/// A lever with no target platform also counts as used.
		/// </summary>
		public bool IsUsed{
			get{
				return _used || (TargetPlatform == null);
			}
		}
		#endregion

		#region Types
		private enum State{
			Normal,
			PulledLeft,
			PulledRight
		}
		#endregion

		#region Fields
		public Transform TargetPlatform;
		//New position of the TargetPlatform
		private Vector3 _targetPosition;

		//Check if this lever has been used already
		private bool _used;
		//Handle to animate a pulling
		[HideInInspector]
		public Transform Handle;
		//Player pulling this lever
		private Transform _puller;
		//Action get when this lever has finished his event
		public Action OnDone;
		#endregion

		#region Methods
		void Awake(){
			Handle = transform.SeekChild("leverhandle");
			if (TargetPlatform == null) {
				UnityEngine.Debug.LogError("Forgot to assign target platform to lever.");
			}
		}

		/// <summary>
		/// Puts the platform beside the lever, on the side away from the puller, at half the lever
		/// width plus half the platform width. With the lever at x = 5, Size.x = 1, platform Size.x
		/// = 2 and the puller on the left, x becomes 6.5. If the puller stands at the lever's x, x
		/// stays 5.
		/// </summary>
		private void CalculateTargetPosition(){
			//Set the target position
			if (TargetPlatform != null && _puller != null) {
				_targetPosition = transform.position;
				if (_puller.position.x < transform.position.x)
				{
					// TargetPlatform must carry a TiledObject component.
					_targetPosition.x = transform.position.x + Size.x * 0.5f + TargetPlatform.GetComponent<TiledObject>().Size.x * 0.5f;
				} else if (_puller.position.x > transform.position.x)
				{
					_targetPosition.x = transform.position.x - Size.x * 0.5f - TargetPlatform.GetComponent<TiledObject>().Size.x * 0.5f;
				}
			}
		}

		/// <summary>
		/// PullLeft and PullRight behave the same. The direction comes only from the puller's
		/// position.
		/// </summary>
		public void PullLeft(Transform from)
		{
			//Return if it was used or has not platform to interact
			if (_used || TargetPlatform == null)
				return;

			//Save the puller
			_puller = from;

			//Set the target position
			CalculateTargetPosition();
			StartCoroutine(DelayedMovePlatform());
		}

		public void PullRight(Transform from)
		{
			//Return if it was used or has not platform to interact
			if (_used || TargetPlatform == null)
				return;
			
			//Save the puller
			_puller = from;
			
			//Set the target position
			CalculateTargetPosition();
			StartCoroutine(DelayedMovePlatform());
		}

		private IEnumerator DelayedMovePlatform()
		{
			// Set before the first wait, so pulls during the sequence are rejected.
			_used = true;
			
			//Wait a second
			yield return Globals.Instance.OneSecWaiter;
			
			//Move the platform to the calculated direction and save its position
			Vector3 oldPos = TargetPlatform.position;
			TargetPlatform.positionTo( 1, _targetPosition );
			
			//Wait lever animation
			yield return Globals.Instance.TwoSecWaiter;
			
			//Move platform back to its old position
			TargetPlatform.positionTo( 1, oldPos );
			
			//Wait lever animation
			yield return Globals.Instance.OneSecWaiter;

			//Event called
			if (OnDone != null)
				OnDone();
		}

		/// <summary>
		/// Mirrors the guard in PullLeft and PullRight.
		/// </summary>
		public bool CanPull()
		{
			return !_used && TargetPlatform != null;
		}
		#endregion
	}
}
