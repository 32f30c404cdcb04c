/*
 * Makes a unit search a vase: Enter clears the path, reads the vase's contents, faces the vase,
 * plays the search animation and returns to Idle after 4 seconds. TransitionTry enters the state
 * for an unused vase next to the unit.
 */
namespace TiledObjects.MovingObjects
{
	using Patterns;
	using Universal.Patterns;
	using UnityEngine;
	using System.Collections;
	using static Names;

	public class UnitSearchVase : FSMState<Unit, MovingObject.States>
	{
		private Vase _vase;

		public override MovingObject.States StateID { get { return MovingObject.States.SearchVase; } }


		public override void Enter( object arg )
		{
			entity.PathFinder.ClearPath();

			_vase = arg as Vase;

			// The value from GetInside is the number of coins granted below.
			int vaseCoins = _vase.GetInside();

			entity.Animator.IsMirror = entity.CachedTransform.position.x > _vase.transform.position.x;

			entity.Animator.SearchVase();

			entity.StartCoroutine( DelayedTransitToIdle() );

			// Coins are credited only when there is at least one coin and it is the local player's
			// turn.
			if ( vaseCoins > 0 &&
				 GamePlay.Match.Instance.LocalPlayerTurn )
			{
				UnitNetworkController.EarnCoins( vaseCoins );
			}
		}

		//---------------------------

		private IEnumerator DelayedTransitToIdle()
		{
			yield return new WaitForSeconds( 4f );

			entity.Animator.Animator.SetBool( UnitAnimator.Parameters.SEARCH_VASE, false );
			entity.Fsm.ChangeState( MovingObject.States.Idle );
		}

		//----------------------------

		public static bool TransitionTry( Unit entity )
		{
			// The first trigger hit must be a vase name, exactly 0.5 away in x, within 0.5 in y
			// and not already used.
			if ( entity.GetController().IsTriggerHit )
			{
				Transform vaseTrans = entity.GetController().TriggerHitsInfo[0].transform;

				if ( Props.IsVase( vaseTrans.name ) )
				{
					if ( Mathf.Abs( entity.CachedTransform.position.x - vaseTrans.position.x ) == 0.5f )
					{
						if ( Mathf.Abs( entity.CachedTransform.position.y - vaseTrans.position.y ) <= 0.5f )
						{
							Vase vase = vaseTrans.GetComponent<Vase>();

							if ( !vase.IsUsed )
							{
								entity.Fsm.ChangeState( MovingObject.States.SearchVase, vase );

								return true;
							}
						}
					}
				}
			}

			return false;
		}

        //-------------------------------
    }
}
