/*
 * Lifts a unit with a trampoline power-up. TransitionTry fires when the controller's first trigger
 * hit is named TrampolinePlaceHolder; TransitTo then stops the run, enters this state with that
 * transform and consumes the power-up in the UI bar. Enter spawns a trampoline at the hit position
 * and runs the unit to just above it. ProceduralJumpUp then plays the sound and jump, ends the
 * unit's moves for the turn and pings the trampoline. A small drop is applied mid-air, and when
 * the animation completes the unit is clamped to the ground and returned to Idle.
 */
using System.Collections;
using Common;
using GamePlay;
using TiledObjects.Patterns;
using UnityEngine;
using Universal.Common;
using Universal.Patterns;
using States = TiledObjects.MovingObjects.MovingObject.States;

namespace TiledObjects.MovingObjects
{
    public class UnitJumpUp : FSMState<Unit, States>
    {
        /// <summary>
        /// The spawned trampoline, kept so ProceduralJumpUp can ping it after the jump starts.
        /// </summary>
        private Trampoline _trampoline;
        #region Properties
        public override States StateID
        {
            get { return States.JumpUp; }
        }
        #endregion

        public override void Enter(object arg = null)
        {
            entity.Animator.OnAnimationDoneEvent += OnJumped;
            entity.Animator.OnMidDoneEvent += OnInAir;
            // The as cast yields null for a non-Transform argument, which makes the next line
            // throw; TransitTo passes the hit transform.
            var hitTransform = arg as Transform;
            _trampoline = Trampoline.InstantiateAt(hitTransform.position);

            // Aims 0.2 above the trampoline and faces toward it, mirrored when the target lies
            // left of the unit.
            entity.Target = _trampoline.transform.position + Vector3.up * .2f;
            entity.Animator.IsMirror = entity.CachedTransform.position.x > entity.Target.x;
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, true);
            entity.MoveToNextTarget(Unit.RunSpeed, OnAboveTrampoline);
            // Outside offline play the power-up use is also reported through the network
            // controller.
            if (Game.PlayMode != Game.Mode.Offline)
            {
                UnitNetworkController.ConsumePowerup(Data.ItemsCollection.Trampoline.ID_INT, null);
            }
        }
        private IEnumerator MoveTargetByY(float dy)
        {
            // Always lowers the unit, 0.1 per frame; for -0.2 that is about two steps.
            float dist = Mathf.Abs(dy);
            while (dist > 0)
            {
                entity.CachedTransform.AddDy(-1e-1f);
                dist -= 1e-1f;
                yield return Globals.Instance.NextFrameWaiter;
            }
        }
        private void OnInAir()
        {
            entity.StartCoroutine(MoveTargetByY(-.2f));
        }

        public override void Exit()
        {
            entity.Animator.OnAnimationDoneEvent -= OnJumped;
            entity.Animator.OnMidDoneEvent -= OnInAir;
        }

        private void OnJumped()
        {
            entity.StartCoroutine(OnJumpedRoutine());
        }

        private IEnumerator OnJumpedRoutine()
        {
            yield return Globals.Instance.NextFrameWaiter;
            entity.GetController().ClampOnGround();
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.JUMP_UP, false);
            entity.Fsm.ChangeState(States.Idle);
        }

        private void OnAboveTrampoline(AbstractGoTween tweener)
        {
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, false);
            entity.StartCoroutine(ProceduralJumpUp());
        }

        private IEnumerator ProceduralJumpUp()
        {
            yield return new WaitForSeconds(.1f);
            Universal.Patterns.SingletonBehaviour<LeopotamGroup.FX.SoundManager>.Instance.PlayFX("Sfx/trampoline");
            entity.Animator.JumpUp();
            // Setting MadeMoves to TurnMoves uses up the turn, so the next Idle entry takes its
            // end-of-moves branch.
            entity.MadeMoves = entity.TurnMoves;
            // The 0.2 s pause times the trampoline ping after the jump animation starts.
            yield return new WaitForSeconds(.2f);
            _trampoline.Ping();
        }

        public static bool CanTransitTo(Unit entity)
        {
            // Only the first trigger hit is examined.
            if (entity.GetController().IsTriggerHit)
            {
                Transform hitTransform = entity.GetController().TriggerHitsInfo[0].transform;
                if (hitTransform.name == "TrampolinePlaceHolder")
                {
                    return true;
                }
            }
            return false;
        }

        public static void TransitTo(Unit entity, Transform hitTransform)
        {
            // A null transform falls back to the first trigger hit, which TransitionTry relies on.
            if (hitTransform == null)
            {
                hitTransform = entity.GetController().TriggerHitsInfo[0].transform;
            }
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, false);
            entity.Fsm.ChangeState(States.JumpUp, hitTransform);
            UI.BattleScene.PowerUpsBar.Instance().Consume("TrampolinePowerUp");
        }
        public static bool TransitionTry(Unit entity)
        {
            if (CanTransitTo(entity))
            {
                TransitTo(entity, null);
                return true;
            }
            return false;
        }
    }
}
