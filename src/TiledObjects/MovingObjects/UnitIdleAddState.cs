/*
 * Idle variant that the unit switches to whenever an Idle animation finishes. On entry it sets the
 * animator's idle-add flag and subscribes to the animation-done event. A quarter second later it
 * asks the controller to re-align the unit if it is flying. It replaces Idle's Enter and Exit
 * without calling them, so face locking, rotation reset and turn logic do not run here.
 */
using System.Collections;
using Common;
using TiledObjects.Patterns;
using UnityEngine;
using Universal.Patterns;
using States = TiledObjects.MovingObjects.MovingObject.States;


namespace TiledObjects.MovingObjects
{
    public class UnitIdleAddState : UnitIdleState
    {
        #region Properties
        public override States StateID
        {
            get { return States.IdleAdd; }
        }
        #endregion

        #region overrided methods
        public override void Enter(object arg = null)
        {
            entity.StartCoroutine(DelayedCheckFlying());
            entity.Animator.SetIdleAdd(true);
            RegisterEvents();
        }
        #endregion

        #region private utilities

        private IEnumerator DelayedCheckFlying()
        {
            yield return Globals.Instance.QuarterSecWaiter;
            if (entity.GetController() != null)
            {
                entity.GetController().AlignOnNodeIfFlying();
            }
        }
        public override void Exit()
        {
            DeRegisterEvents();
            entity.Animator.SetIdleAdd(false);
        }
        private void RegisterEvents()
        {
            entity.Animator.OnAnimationDoneEvent += OnAnimationDone;
        }

        private void DeRegisterEvents()
        {
            entity.Animator.OnAnimationDoneEvent -= OnAnimationDone;
        }

        private void OnAnimationDone()
        {
            // Goes back to Idle, whose own done handler switches to IdleAdd again, so the two
            // states alternate each time an animation ends.
            entity.Fsm.ChangeState(States.Idle);
        }

        #endregion
    }
}
