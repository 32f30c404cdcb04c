/*
 * Lets a Cowboy unit throw a whip at a node found by Whip.CanBeThrownFrom. TransitionTry starts
 * the state only for an idle Cowboy whose feature flag is not yet set. Enter sets that flag,
 * resets the camera offset and calls GetClose, which moves the unit in z toward the target
 * platform and then starts the throw. The animation-done event waits two frames, clamps the unit
 * to the ground, clears the whip animation and returns to Idle, where Exit unsubscribes.
 */
namespace TiledObjects.MovingObjects
{
	using Patterns;
    using UnityEngine;
    using System.Collections;
    using Common;
    using Universal.Patterns;
    using LeopotamGroup.FX;
    using GamePlay;
    using AI;

	public class UnitThrowWhip : FSMState<Unit, MovingObject.States>
	{
		private Node _targetNode;

		//-------------------------------


		public override void Enter( object arg = null )
		{
			// Set on entry, so TransitionTry refuses any further throw while the flag stays set.
			entity.GetController().IsFeatureConsumed = true;
			CameraFollow.Current.ResetOffset();
			_targetNode = (Node)arg;

			entity.Animator.OnAnimationDoneEvent += OnWhipThrown;

			GetClose();
		}

        //-------------------------------

        public override void Exit()
		{
			entity.Animator.OnAnimationDoneEvent -= OnWhipThrown;
		}

		//----------------------------------

		private void GetClose()
		{
			entity.Animator.Animator.SetBool( UnitAnimator.Parameters.MOVE, true );

			Vector3 tempTarget = entity.CachedTransform.position;

			// Only z changes, to 1.1 less than the target platform's z. For example, a platform at
			// z 5 gives 3.9.
			tempTarget.z = _targetNode.GetPlatform().transform.position.z - 1.1f;

			entity.MoveTo( tempTarget, Unit.RunSpeed, ( tweener ) =>
				{
					entity.Animator.Animator.SetBool( UnitAnimator.Parameters.MOVE, false );

					entity.StartCoroutine( ThrowWhipRoutine() );
				} );
		}

		//--------------------------------

		private IEnumerator ThrowWhipRoutine()
		{
			yield return new WaitForSeconds( 0.35f );

			entity.Animator.ThrowWhip();

			// The whip faces -1 when the unit is mirrored and 1 otherwise.
			var whip = Whip.InstantiateFor( entity.CachedTransform, entity.Animator.IsMirror ? -1 : 1 );

			whip.Throw();

			SoundManager.Instance.PlayFX( "Sfx/whip" );
		}

		//--------------------------------

		private void OnWhipThrown()
		{
			entity.StartCoroutine( OnWhipThrownRoutine() );
		}

		//--------------------------------

		private IEnumerator OnWhipThrownRoutine()
		{
			// Two frames pass before the unit is clamped to the ground.
			yield return Globals.Instance.NextFrameWaiter;
			yield return Globals.Instance.NextFrameWaiter;

			entity.GetController().ClampOnGround();

			entity.Animator.Animator.SetBool( UnitAnimator.Parameters.WHIP, false );
			entity.Fsm.ChangeState( MovingObject.States.Idle );
		}

		//--------------------------------

		public override MovingObject.States StateID { get { return MovingObject.States.ThrowWhip; } }

        //--------------------------------

        public static bool TransitionTry( Unit entity )
		{
			// A unit that is not a Cowboy, is not idle or has already used its feature never
			// enters this state.
			if ( entity.Type != Unit.UnitType.Cowboy ||
				 !entity.Animator.IsIdle() ||
				 entity.GetController().IsFeatureConsumed )
			{
				return false;
			}

			Node targetNode = Whip.CanBeThrownFrom( entity.transform.position, entity.GetController().EntityNode );

			if ( targetNode != null )
			{
				entity.Fsm.ChangeState( MovingObject.States.ThrowWhip, targetNode );

				return true;
			}

			return false;
		}

        //----------------------------
    };
}
