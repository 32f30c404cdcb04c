/*
 * Plays the unit's win animation, then after 3 seconds clears the WIN parameter and returns the
 * unit to Idle.
 */
namespace TiledObjects.MovingObjects
{
	using System.Collections;
	using UnityEngine;
	using Patterns;

	public class UnitWinState : FSMState<Unit, MovingObject.States>
	{
		public override MovingObject.States StateID { get { return MovingObject.States.Win; } }


		public override void Enter( object arg = null )
		{
			entity.Animator.Win();
			entity.StartCoroutine( DelayedSwitchToIdle() );
		}

		//-------------------------

		private IEnumerator DelayedSwitchToIdle()
		{
			yield return new WaitForSeconds( 3.0f );

			entity.Animator.Animator.SetBool( UnitAnimator.Parameters.WIN, false );
			entity.Fsm.ChangeState( MovingObject.States.Idle );
		}

        //------------------------

    }
}
