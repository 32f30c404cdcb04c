/*
 * Walks a unit along its path one segment at a time. Enter waits a frame. If the unit was idling
 * on a ladder, it first plays the ladder-end animation; otherwise it may nudge the target beside a
 * usable torch, lever or vase on the last move. It then starts the run tween. Each finished
 * segment removes its path marker, refreshes the unit's node and advances to the next target. The
 * walk continues only while the exit check keeps this state and the new target is at the same
 * height; any other case returns to Idle.
 */
using System.Collections;
using System.Collections.Generic;
using Common;
using GamePlay;
using TiledObjects.Patterns;
using UnityEngine;
using Universal.Patterns;
using States = TiledObjects.MovingObjects.MovingObject.States;

namespace TiledObjects.MovingObjects
{
    public class UnitMoveState : FSMState<Unit, States>
    {
        #region FsmState Overrided

        public override void Enter(object arg = null)
        {
            entity.StartCoroutine(ProcessLadderIdle());
        }

        private IEnumerator ProcessLadderIdle()
        {
            yield return Globals.Instance.NextFrameWaiter;
            if (entity.Animator.IsLadderIdle())
            {
                entity.Animator.FinishClimbDownLadder();
                entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_END_DOWN, true);
                entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_IDLE, false);
                // Gives the ladder-end animation 0.75 s before running begins.
                yield return new WaitForSeconds(.75f);
            }
            else
            {
                CheckProps();
            }
            entity.Animator.AdjustDirection();
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, true);
            entity.MoveToNextTarget(Unit.RunSpeed, OnSegmentMoveDone);
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_END_DOWN, false);
        }
        public override States StateID
        {
            get { return States.Move; }
        }

        private void CheckProps()
        {
            // Only on the last move: if a torch, unused lever or unused vase sits 0.25 above the
            // target, the target moves half a unit back toward the unit, is rounded to whole x,
            // and is set 0.25 in front of the prop in z. E.g. unit x 2 and target x 5 give 4.5,
            // which Mathf.Round turns into 4.
            if (entity.GetController().IsLastMove())
            {
                var seekProp = Game.Instance.CurrentLevel.Props.Contains3D(entity.Target + Vector3.up * .25f);

                if (seekProp != null
                 && ("Torch" == seekProp.name || "Lever" == seekProp.name && !seekProp.GetComponent<Lever>().IsUsed
                  || Names.Props.IsVase(seekProp.name) && !seekProp.GetComponent<Vase>().IsUsed))
                {
                    float dx = 0;
                    if (entity.Target.x > entity.CachedTransform.position.x)
                    {
                        dx = -.5f;
                    }
                    else if (entity.Target.x < entity.CachedTransform.position.x)
                    {
                        dx = .5f;
                    }
                    else
                    {
                        // When target and unit share x, the shift follows facing: +0.5 when
                        // mirrored, -0.5 otherwise.
                        dx = entity.Animator.IsMirror ? .5f : -.5f;
                    }
                    entity.Target.x += dx;
                    entity.Target.x = Mathf.Round(entity.Target.x);
                    entity.Target.z = seekProp.transform.position.z - .25f;
                }
            }
        }
        public override void SetupTransitions()
        {
            // The list is created only when absent, so a repeated setup appends another Idle
            // transition.
            if (_exitTransition == null)
            {
                _exitTransition = new List<Transition<Unit, States>>();
            }
            Transition<Unit, States> transition = new Transition<Unit, States>(this, entity.Fsm.GetState(States.Idle), entity.Fsm, () => UnitIdleState.TransitionTry(entity));
            _exitTransition.Add(transition);
        }
        #endregion

        private void OnSegmentMoveDone(AbstractGoTween tween)
        {
            var pathViewer = Universal.Patterns.SingletonBehaviour<PathViewer>.Instance;
            pathViewer.RemovePathBallAt(entity.NextPointIndex);

            entity.GetController().CalculateEntityNode();

            if (entity.GetController().SetNextTarget())
            {
                // Continues only when ExitCheck reports that the state is still Move.
                if (StateID == ExitCheck())
                {
                    // A change in height ends the walk in Idle, whose transitions then choose the
                    // next action.
                    if (entity.Target.y == entity.CachedTransform.position.y)
                    {
                        CheckProps();
                        entity.MoveToNextTarget(Unit.RunSpeed, OnSegmentMoveDone);
                    }
                    else
                    {
                        entity.Fsm.ChangeState(States.Idle);
                    }
                }
            }
            else
            {
                entity.Fsm.ChangeState(States.Idle);
            }
        }
    }
}
