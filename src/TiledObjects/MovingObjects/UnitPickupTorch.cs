/*
 * Runs a unit through picking up a torch, lighting it, showing the nearest treasure and throwing
 * the torch away. Enter clears the path, stores the torch and the grid node under it, subscribes
 * to two animator events, turns the unit toward the torch and starts the pickup animation. The
 * hand-on-ground event starts a coroutine that moves the torch into the hand, lights it and, on
 * the local player's turn, pans the camera to the nearest treasure before the torch is thrown and
 * destroyed. The animation-done event runs the unit to the torch's column and returns it to Idle,
 * whose state change calls Exit to unsubscribe.
 */
using UnityEngine;

namespace TiledObjects.MovingObjects
{
	using System.Collections;
	using AI;
	using Common;
	using Patterns;
	using LeopotamGroup.FX;
    using UnityEngine.SceneManagement;
    using GamePlay;
    using UI.Dialogs;
    using Universal.Common;

    public class UnitPickupTorch : FSMState<Unit, MovingObject.States>
	{
		/// <summary>
		/// Passed to Enter by TransitionTry. It is parented to a hand, then detached and destroyed
		/// at the end of the coroutine.
		/// </summary>
		private TiledObject _torch;
		/// <summary>
		/// Flame instance created under the torch's first child and destroyed just before the torch
		/// is thrown.
		/// </summary>
		private GameObject _torchFlame;
		/// <summary>
		/// Looked up in Enter, while the torch still lies on the ground, so OnTorchThrown can run
		/// to its x after the torch itself has been destroyed.
		/// </summary>
		private Node _torchNode;

		public override MovingObject.States StateID { get { return MovingObject.States.PickUpTorch; } }

		public override void Enter( object arg = null )
		{
			entity.PathFinder.ClearPath();

			// The skip button is hidden during the pickup in every scene except the one named
			// "Tutorial".
			if ( SceneManager.GetActiveScene().name != "Tutorial" )
			{
				entity.GetController().MatchController.UIController.SetSkipButtonVisible( false );
			}

			_torch = (TiledObject)arg;

			_torchNode = entity.PathFinder.Grid.GetNodeAtWorldPosition( _torch.transform.position );

			RegisterEvents();

			// Mirrored when the torch lies left of the unit. For example, a unit at x 3.5 and a
			// torch at x 3 gives true. The flag later picks the hand, the torch flip and the
			// offset sign.
			entity.Animator.IsMirror = entity.CachedTransform.position.x > _torch.transform.position.x ? true : false;
			entity.Animator.PickUpTorch();
		}

		//---------------------------------

		private void OnHandOnGround()
		{
			// The coroutine runs on the unit, and Exit does not stop it.
			entity.StartCoroutine( OnTorchCloseToHand() );
		}

		//---------------------------------

		private void RegisterEvents()
		{
			// Each Enter adds one handler of each kind, so Exit must run before the next pickup or
			// the handlers would fire twice.
			entity.Animator.OnAnimationDoneEvent += OnTorchThrown;
			entity.Animator.OnHandOnGroundEvent += OnHandOnGround;
		}

		//---------------------------------

		private void UnRegisterEvents()
		{
			entity.Animator.OnAnimationDoneEvent -= OnTorchThrown;
			entity.Animator.OnHandOnGroundEvent -= OnHandOnGround;
		}

		//---------------------------------

		public override void Exit()
		{
			UnRegisterEvents();
		}

		//---------------------------------

		private void OnTorchThrown()
		{
			// Runs when the pickup animation ends. The unit runs to the torch node's x, then stops
			// the move animation, sets the vases back to a fade of 1 (undoing the 0.39 set on the
			// local turn) and goes to Idle.
			entity.Animator.Animator.SetBool( UnitAnimator.Parameters.MOVE, true );

			entity.MoveToX( _torchNode.Position.x, Unit.RunSpeed, ( tweener ) =>
				{
					entity.Animator.Animator.SetBool( UnitAnimator.Parameters.MOVE, false );

					Vase.SetVasesFade( 1f );

					entity.Fsm.ChangeState( MovingObject.States.Idle );
				} );
		}

		//--------------------------------

		private IEnumerator OnTorchCloseToHand()
		{
			// A mirrored unit holds the torch in its left hand, otherwise in its right.
			Transform handTransform = entity.Animator.IsMirror ? entity.Animator.LeftHand : entity.Animator.RightHand;

			if ( entity.Animator.IsMirror )
			{
				_torch.transform.FlipX();
			}

			// Sign for the hand offset. With an offset of (0.2, 0, 0), a non-mirrored unit gets
			// (-0.2, 0, 0) and a mirrored one gets (0.2, 0, 0).
			float scale = entity.Animator.IsMirror ? 1 : -1;

			_torch.transform.parent = handTransform;

			// With a zero offset the torch keeps its world position, because assigning a parent
			// keeps the world transform.
			if ( entity.HandOffsetLever != Vector3.zero )
			{
				UnityEngine.Debug.Log( 1 );
				_torch.transform.localPosition = entity.HandOffsetLever * scale;
			}

			// One half-second wait before the match sound and another before the flame appears.
			yield return Globals.Instance.HalfSecWaiter;

			SoundManager.Instance.PlayFX( "Sfx/torch-matches" );

			yield return Globals.Instance.HalfSecWaiter;

			// The flame is placed on the torch's first child with a fixed local position, rotation
			// and scale.
			_torchFlame = Factory.CreateAssetAtPath( "TorchFlame", _torch.transform.GetChild( 0 ).transform );

			_torchFlame.transform.parent = _torch.transform.GetChild( 0 ).transform;
			_torchFlame.transform.localPosition = new Vector3( 0f, 0.499f, 0f );
			_torchFlame.transform.localRotation = Quaternion.Euler( -90f, 0f, 0f );
			_torchFlame.transform.localScale = new Vector3( 0.73f, 0.73f, 0.73f );

			// Only the local player's turn dims the vases and shows the treasure. Other clients
			// wait a fixed delay instead.
			if ( Match.Instance.LocalPlayerTurn )
			{
				Vase.SetVasesFade( 0.39f );

				Transform treasure = entity.GetController().MatchController.FollowNearestTreasure( entity.CachedTransform );

				if ( treasure != null )
				{
					var notifyDialog = new NotificationDialog();

					notifyDialog.RootGO.transform.SetY( 250f );

					notifyDialog.Visible = true;

					entity.GetController().MatchController.LevelCamera.ViewMode = true;

					// The camera's speed is halved for the 4-second treasure view, then the saved
					// value is put back.
					float savedMultiplier = entity.GetController().MatchController.LevelCamera.MoveMultiplier;
					entity.GetController().MatchController.LevelCamera.MoveMultiplier = 0.5f;

					entity.GetController().MatchController.LevelCamera.trackedObject = treasure.transform;

					yield return new WaitForSeconds( 4f );

					notifyDialog.Visible = false;

					entity.GetController().MatchController.LevelCamera.MoveMultiplier = savedMultiplier;

					// Camera control goes back to the unit: the treasure is unfollowed, view mode
					// is turned off and the unit is tracked again.
					entity.GetController().MatchController.UnFollowTreasure();

					entity.GetController().MatchController.LevelCamera.ViewMode = false;

					entity.GetController().MatchController.LevelCamera.trackedObject = entity.CachedTransform;
					entity.GetController().MatchController.LevelCamera.BackToPlayer();

					yield return new WaitForSeconds( 3f );
				}
			}
			else
			{
				yield return new WaitForSeconds( 8.390f );
			}

			// The flame goes first. After 0.25 s the torch is detached and tweened over 0.1 s by 2
			// down and 2 in z, then destroyed 0.12 s later.
			entity.Animator.ThrowTorchAway();

			Object.Destroy( _torchFlame.gameObject );

			yield return new WaitForSeconds( 0.25f );

			_torch.transform.parent = null;

			_torch.transform.positionTo( 0.1f, _torch.transform.position + new Vector3( 0f, -2f, 2f ) );

			yield return new WaitForSeconds( 0.12f );

			Object.Destroy( _torch.gameObject );
		} 

		//---------------------------------

		public static bool TransitionTry( Unit entity )
		{
			// Only the first trigger hit is checked. It must be named "Torch" and lie exactly 0.5
			// away in x; for example, a unit at 2.5 qualifies for a torch at 3.0, but one at 2.4
			// does not.
			if ( entity.GetController().IsTriggerHit )
			{
				Transform torchTrans = entity.GetController().TriggerHitsInfo[0].transform;

				if ( torchTrans.name == "Torch" )
				{
					if ( Mathf.Abs( entity.CachedTransform.position.x - torchTrans.position.x ) == 0.5f )
					{
						entity.Fsm.ChangeState( MovingObject.States.PickUpTorch, torchTrans.GetComponent<TiledObject>() );

						return true;
					}
				}
			}

			return false;
		}

        //---------------------------------
    }
}
