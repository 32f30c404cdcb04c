/*
 * Makes a unit pull a lever and then ride the platform that the lever moves. Enter subscribes to
 * the animator's pull-start and pull-end events, clears the path, stops the move animation and
 * calls DelayedEnter. DelayedEnter turns the unit toward the lever, triggers the pull on that
 * side, listens for the lever's OnDone and starts DelayedReleaseLever. While the pull flag is set,
 * Execute turns the lever handle in step with the left hand's motion. The release coroutine
 * parents the unit to the target platform and runs it onto it. When the lever reports done,
 * OnPlatformMoveDone restores the parent and Target and returns to Idle.
 */
namespace TiledObjects.MovingObjects
{
	using System.Collections;
	using Common;
	using Patterns;
	using Universal.Patterns;
	using UnityEngine;
	using LeopotamGroup.FX;

    public class UnitPullLeverState : FSMState<Unit, MovingObject.States>
	{
		/// <summary>
		/// The unit's Target before the ride, put back in OnPlatformMoveDone.
		/// </summary>
		private Vector3 _savedTarget;

		private Lever _lever;
		/// <summary>
		/// The unit's parent before it is attached to the platform, restored when the lever reports
		/// done.
		/// </summary>
		private Transform _entityParent;

		/// <summary>
		/// True between the animator's OnPullStart and OnPullEnd events. Execute turns the handle
		/// only while it is set.
		/// </summary>
		private bool _pulling;

		public override MovingObject.States StateID { get { return MovingObject.States.PullLever; } }

		public override void Enter( object arg )
		{	
			RegisterEvents();

			_lever = arg as Lever;

			_pulling = false;

			entity.PathFinder.ClearPath();

			entity.Animator.Animator.SetBool( UnitAnimator.Parameters.MOVE, false );

			DelayedEnter();
		}

		public override void Exit()
		{
			DeRegisterEvents();
		}

		//---------------------------------

		private void RegisterEvents()
		{
			entity.Animator.OnPullStart += OnPullStart;
			entity.Animator.OnPullEnd += OnPullEnd;
		}

		//---------------------------------

		private void DeRegisterEvents()
		{
			entity.Animator.OnPullStart -= OnPullStart;
			entity.Animator.OnPullEnd -= OnPullEnd;
		}

		//---------------------------------

		private void OnPullEnd()
		{
			_pulling = false;
		}

		//---------------------------------

		private void OnPullStart()
		{
			_pulling = true;
		}

		//---------------------------------

		private void DelayedEnter()
		{
			// A unit right of the lever is mirrored and calls PullRight; otherwise it calls
			// PullLeft. Both receive the unit's transform.
			entity.Animator.IsMirror = entity.CachedTransform.position.x > _lever.transform.position.x ? true : false;

			if ( entity.Animator.IsMirror )
			{
				_lever.PullRight( entity.CachedTransform );
			}
			else
			{
				_lever.PullLeft( entity.CachedTransform );
			}

			// Exit does not remove this handler; OnPlatformMoveDone removes it.
			_lever.OnDone += OnPlatformMoveDone;

			entity.Animator.PullLever();

			SoundManager.Instance.PlayFX( "Sfx/lever" );

			entity.StartCoroutine( DelayedReleaseLever() );
		}

		//----------------------------------

		public override void Execute()
		{
			if ( _pulling )
			{
				// The rotation follows the hand's x movement this frame. A delta of 0.1 turns the
				// handle -6 degrees about z.
				_lever.Handle.Rotate( 0f, 0f, -60f * entity.Animator.LeftHandTracker.DeltaPosition.x );
			}
		}

		//-----------------------------------

		private IEnumerator DelayedReleaseLever()
		{
			// Waits 1.2 s, clears the pull animation, then waits one more second before the ride.
			yield return new WaitForSeconds( 1.2f );

			entity.Animator.Animator.SetBool( UnitAnimator.Parameters.PULL_LEVER, false );

			yield return Globals.Instance.OneSecWaiter;

			// A next path point within 0.5 in x counts as reached: its path ball is removed and
			// the controller moves on to the following target.
			if ( entity.PathFinder.Path != null &&
				 entity.NextPointIndex < entity.PathFinder.Path.Length )
			{
				if ( Mathf.Abs( entity.PathFinder.Path[entity.NextPointIndex].Node.Position.x - entity.CachedTransform.position.x ) <= 0.5f )
				{
					PathViewer.Instance.RemovePathBallAt( entity.NextPointIndex );

					entity.GetController().SetNextTarget();
				}
			}

			// Parenting makes the unit move along with the platform.
			_entityParent = entity.CachedTransform.parent;
			entity.CachedTransform.parent = _lever.TargetPlatform;

			// dx is 0.5 for platforms wider than 1 and points back toward the unit. For example, a
			// platform at x 5 with width 2 and a unit at x 3 gives a target x of 4.5; a unit at x
			// 7 gives 5.5.
			float dx = _lever.TargetPlatform.GetComponent<TiledObject>().Size.x > 1f ? 0.5f : 0f;
			dx = _lever.TargetPlatform.transform.position.x > entity.CachedTransform.position.x ? dx : -dx;
			_savedTarget = entity.Target;
			// Only x changes; the unit keeps its own y and z.
			entity.Target = new Vector3( _lever.TargetPlatform.position.x - dx, entity.CachedTransform.position.y, entity.CachedTransform.position.z );

			entity.Animator.IsMirror = entity.CachedTransform.position.x > entity.Target.x ? true : false;
			entity.Animator.Animator.SetBool( UnitAnimator.Parameters.MOVE, true );

			entity.MoveToNextTarget( Unit.RunSpeed, ( x ) =>
				{
					entity.Animator.Animator.SetBool( UnitAnimator.Parameters.MOVE, false );
				}, true );
		}

		//-----------------------------------

		private void OnPlatformMoveDone()
		{
			entity.CachedTransform.parent = _entityParent;

			_lever.OnDone -= OnPlatformMoveDone;
			entity.Target = _savedTarget;

			entity.Fsm.ChangeState( MovingObject.States.Idle );
		}

		//----------------------------------

		public static bool TransitionTry( Unit entity )
		{
			// The first trigger hit must be named "Lever", be exactly 0.5 away in x, sit exactly
			// level with the unit's VisualYCenter and be unused.
			if ( entity.GetController().IsTriggerHit )
			{
				Transform leverTrans = entity.GetController().TriggerHitsInfo[0].transform;
				float dX = Mathf.Abs( entity.CachedTransform.position.x - leverTrans.position.x );
				float dY = Mathf.Abs( leverTrans.position.y - entity.VisualYCenter );
				if ( leverTrans.name == "Lever" &&
					 dX == 0.5f &&
					 dY == 0f )
				{
					Lever lever = leverTrans.GetComponent<Lever>();

					if ( !lever.IsUsed )
					{
						entity.Fsm.ChangeState( MovingObject.States.PullLever, lever );
						return true;
					}
				}
			}

			return false;
		}

        //--------------------------------
    }
}
