/*
 * Resting state of the unit state machine, entered between actions. Enter refreshes the unit's
 * node, then takes one of two routes. If the controller says the unit can move and no slime holds
 * it, only a delayed exit check is scheduled. Otherwise the unit is turned back to face 90 degrees
 * and the controller's turn logic runs. SetupTransitions builds the list of exit transitions, each
 * guarded by a test from the target state's class. While idle, Execute turns the unit toward the
 * camera once a one-second face lock set on entry runs out.
 */
using System.Collections;
using System.Collections.Generic;
using Common;
using GamePlay;
using TiledObjects.Patterns;
using UnityEngine;
using UnityEngine.SceneManagement;
using Universal.Patterns;
using States = TiledObjects.MovingObjects.MovingObject.States;
namespace TiledObjects.MovingObjects
{
    public class UnitIdleState : FSMState<Unit, States>
    {
        #region properties
        public override States StateID
        {
            get { return States.Idle; }
        }
        #endregion

        #region FsmState Overrided

        /// <summary>
        /// Kept so Exit can stop the exact coroutine instances started in Enter; DelayedTransition
        /// starts this same instance, so both paths share its progress.
        /// </summary>
        private IEnumerator _resetRotationRoutine;
        private IEnumerator _delayedTransitionRoutine;
        /// <summary>
        /// Set in Enter and cleared one second later by UnlockFace; while it is set, Execute leaves
        /// the mirror flag alone.
        /// </summary>
        private bool _lockFace; //must lock face after it turns to reset to default position

        public override void SetupTransitions()
        {
            _exitTransition = new List<Transition<Unit, States>>();
            // UnitJumpUp.TransitionTry changes to JumpUp itself when the first trigger hit is the
            // trampoline placeholder, so this guard both tests and performs the change.
            Transition<Unit, States> transition = new Transition<Unit, States>(this, entity.Fsm.GetState(States.JumpUp), entity.Fsm, () => UnitJumpUp.TransitionTry(entity));
            _exitTransition.Add(transition);

            transition = new Transition<Unit, States>(this, entity.Fsm.GetState(States.PickUpTorch), entity.Fsm, () => UnitPickupTorch.TransitionTry(entity));
            _exitTransition.Add(transition);

            transition = new Transition<Unit, States>(this, entity.Fsm.GetState(States.SearchVase), entity.Fsm, () => UnitSearchVase.TransitionTry(entity));
            _exitTransition.Add(transition);

            transition = new Transition<Unit, States>(this, entity.Fsm.GetState(States.PullLever), entity.Fsm, () => UnitPullLeverState.TransitionTry(entity));
            _exitTransition.Add(transition);

            transition = new Transition<Unit, States>(this, entity.Fsm.GetState(States.ClimbDownLadder), entity.Fsm, () => UnitClimbDownLadderState.TransitionTry(entity));
            _exitTransition.Add(transition);
            transition = new Transition<Unit, States>(this, entity.Fsm.GetState(States.ClimbUpPlaform), entity.Fsm, () => UnitClimbUpPlatform.TransitionTry(entity));
            _exitTransition.Add(transition);
            transition = new Transition<Unit, States>(this, entity.Fsm.GetState(States.ClimbUpStairs), entity.Fsm, () => UnitClimbUpStairs.TransitionTry(entity));
            _exitTransition.Add(transition);
            transition = new Transition<Unit, States>(this, entity.Fsm.GetState(States.ClimbDownStairs), entity.Fsm, () => UnitClimbDownStairs.TransitionTry(entity));
            _exitTransition.Add(transition);
            transition = new Transition<Unit, States>(this, entity.Fsm.GetState(States.ClimbUpLadder), entity.Fsm, () => UnitClimbUpLadderState.TransitionTry(entity));
            _exitTransition.Add(transition);
            transition = new Transition<Unit, States>(this, entity.Fsm.GetState(States.ClimbDownPlatform), entity.Fsm, () => UnitClimbDownPlatform.TransitionTry(entity));
            _exitTransition.Add(transition);

            // The move guard only requires the target to be within 0.3 units vertically; e.g.
            // target y 2.0 and unit y 1.8 give 0.2 and pass, while a 1.0 step fails.
            transition = new Transition<Unit, States>(this, entity.Fsm.GetState(States.Move), entity.Fsm, delegate ()
                {
                    var yDif = Mathf.Abs(entity.Target.y - entity.CachedTransform.position.y);
                    return yDif < .3f;
                });
            _exitTransition.Add(transition);
        }
        protected override void OnEntityRegistered()
        {
            base.OnEntityRegistered();
        }
        public override void Enter(object arg = null)
        {
            // Refreshes the controller's record of the node the unit stands on at every entry.
            if (entity.GetController() != null)
            {
                entity.GetController().CalculateEntityNode();
            }
            // New iterator objects are made on each entry because a finished IEnumerator cannot be
            // run again; Exit stops exactly these.
            _resetRotationRoutine = ResetRotate();
            _delayedTransitionRoutine = DelayedTransition();
            RegisterEvents();
            _lockFace = true;
            entity.StartCoroutine(UnlockFace());
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, false);
            // When the unit can still move and CheckForSlime returns false, only the delayed
            // transition runs and the rest of Enter is skipped; the rotation still happens inside
            // DelayedTransition.
            if (entity.GetController() != null && entity.GetController().CanMove())
            {
                if (!entity.GetController().CheckForSlime())
                {
                    entity.StartCoroutine(_delayedTransitionRoutine);
                    return;
                }
            }
            // On a ladder the facing is left unchanged.
            if (!entity.Animator.IsLadderIdle())
            {
                entity.StartCoroutine(_resetRotationRoutine);
            }

            if (entity.GetController() != null)
            {

                // Used-up moves or a remaining path hand over to the controller's end-of-moves
                // handler; otherwise the controller is freed and asked to decide again. E.g.
                // TurnMoves 3 and MadeMoves 3 take the first branch even with an empty path.
                if (entity.MadeMoves >= entity.TurnMoves || !entity.PathFinder.IsEmpty)
                {
                    entity.GetController().OnMovesMade();
                }
                else
                {
                    entity.GetController().Busy = false;
                    entity.GetController().Decide();
                }
            }
            // Only outside the scene named Tutorial and in offline play is the move count reset on
            // each idle entry.
            if (SceneManager.GetActiveScene().name != "Tutorial" && Game.PlayMode == Game.Mode.Offline)
            {
                entity.ResetMoves();
            }
        }


        public override void Execute()
        {
            // The 0.5 dead zone means small horizontal offsets never change the facing; the unit
            // is mirrored when the camera lies to its left.
            if (!_lockFace)
            {
                var dirDif = Mathf.Abs(CameraFollow.Current.CachedTransform.transform.position.x - entity.CachedTransform.position.x);
                if (dirDif > .5f)
                {
                    entity.Animator.IsMirror = CameraFollow.Current.CachedTransform.position.x < entity.CachedTransform.position.x;
                }
            }
        }
        public override void Exit()
        {
            entity.StopCoroutine(_resetRotationRoutine);
            entity.StopCoroutine(_delayedTransitionRoutine);
            DeRegisterEvents();
        }
        #endregion

        #region TransitionChecks
        /// <summary>
        /// Guard used by Move: when the controller reports the unit cannot move, it forces Idle and
        /// returns true.
        /// </summary>
        public static bool TransitionTry(Unit entity)
        {
            if (!entity.GetController().CanMove())
            {
                entity.Fsm.ChangeState(States.Idle);
                return true;
            }
            return false;
        }
        #endregion
        #region private utilities
        private IEnumerator UnlockFace()
        {
            yield return Globals.Instance.OneSecWaiter;
            _lockFace = false;
        }

        /// <summary>
        /// Slerps 20 percent of the remaining rotation per step until the local yaw lies between 89
        /// and 91 degrees, then snaps to exactly 90 and waits 0.3 s, so anything yielding on it
        /// waits out that pause too.
        /// </summary>
        private IEnumerator ResetRotate()
        {
            var finalRot = Quaternion.Euler(0, 90, 0);
            while (!MathExtensions.WithinRange(entity.CachedTransform.localEulerAngles.y, 89, 91))
            {
                entity.CachedTransform.localRotation = Quaternion.Slerp(entity.CachedTransform.localRotation, finalRot, .2f);
                yield return new WaitForSeconds(1e-3f);
            }
            entity.CachedTransform.localRotation = finalRot;
            yield return new WaitForSeconds(.3f);
        }

        /// <summary>
        /// Runs the rotation to completion, waits another 0.15 s, then runs the exit check, so a
        /// unit that can move turns back to 90 degrees before leaving Idle.
        /// </summary>
        private IEnumerator DelayedTransition()
        {
            yield return entity.StartCoroutine(_resetRotationRoutine);
            yield return new WaitForSeconds(.15f);
            ExitCheck();
        }
        #endregion
        #region EventHandling
        private void RegisterEvents()
        {
            entity.Animator.OnAnimationDoneEvent += OnAnimationDone;
            entity.Animator.OnAnimationStartEvent += OnAnimationStart;
        }

        private void DeRegisterEvents()
        {
            entity.Animator.OnAnimationDoneEvent -= OnAnimationDone;
            entity.Animator.OnAnimationStartEvent -= OnAnimationStart;
        }

        /// <summary>
        /// Each animation start re-aligns a flying unit, as IdleAdd does after its delay.
        /// </summary>
        private void OnAnimationStart()
        {
            if (entity.GetController() != null)
            {
                entity.GetController().AlignOnNodeIfFlying();
            }
        }

        private void OnAnimationDone()
        {
            entity.Fsm.ChangeState(States.IdleAdd);
        }
        #endregion
    }
}
