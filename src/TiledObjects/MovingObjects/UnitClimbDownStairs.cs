/*
 * Moves a unit down a flight of stairs. Enter records whether the current or next path node has 2
 * m stairs, aligns the unit's z with the current node, sets the animator flags and starts a
 * coroutine. After 0.75 s that coroutine consumes one path step, or two for 2 m stairs. The
 * animation-done event then consumes one more step, clears the stair flags, waits a frame, snaps
 * the unit to the ground and returns it to Idle. TransitionTry enters when the next node's stairs
 * sit below the unit.
 */
using System;
using System.Collections;
using AI;
using TiledObjects.Patterns;
using Universal.Common;
using Universal.Patterns;
using UnityEngine;
using Common;

namespace TiledObjects.MovingObjects
{
    public class UnitClimbDownStairs : FSMState<Unit, MovingObject.States>
    {
        /// <summary>
        /// True when either the current or next node has 2 m stairs; it drives the Is2m animator
        /// flag and the extra step.
        /// </summary>
        private Boolean _is2mStairs;

        public UnitClimbDownStairs() : base()
        {

        }

        public override void Enter(object arg = null)
        {
            entity.Animator.OnAnimationDoneEvent += OnStairsClimbed;

            // Reads both CurrentPointIndex and NextPointIndex; TransitionCheck bounds only the
            // next one.
            _is2mStairs = entity.PathFinder.Path[entity.CurrentPointIndex].Node.HasStair2m() || entity.PathFinder.Path[entity.NextPointIndex].Node.HasStair2m();

            entity.CachedTransform.SetZ(entity.PathFinder.Path[entity.CurrentPointIndex].Node.Position.z, false);
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.Is2m, _is2mStairs);
            entity.Animator.AdjustDirection();

            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.STAIRS_DOWN_START, true);

            entity.StartCoroutine(ClimbDownStairs());
        }

        public override void Exit()
        {
            entity.Animator.OnAnimationDoneEvent -= OnStairsClimbed;
        }

        void OnStairsClimbed()
        {
            entity.StartCoroutine(FinishClimb());
        }

        public override MovingObject.States StateID
        {
            get { return MovingObject.States.ClimbDownStairs; }
        }

        IEnumerator ClimbDownStairs()
        {
            yield return new WaitForSeconds(0.75f);
            entity.GetController().ConsumeStep(false);

            if (_is2mStairs == true)
            {
                entity.GetController().ConsumeStep(false);
            }
        }

        IEnumerator FinishClimb()
        {
            entity.GetController().ConsumeStep(false);
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.STAIRS_DOWN_START, false);
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, false);
            // Ground clamping and the switch to Idle run one frame after the flags are cleared.
            yield return Globals.Instance.NextFrameWaiter;
            entity.GetController().ClampOnGround();
            entity.Fsm.ChangeState(MovingObject.States.Idle);
        }

        /// <summary>
        /// Used only by TransitionTry. It is true when the next node has stairs whose y is below
        /// the unit's.
        /// </summary>
        static Boolean TransitionCheck(Unit entity)
        {
            if (entity.PathFinder.IsEmpty == true || entity.NextPointIndex >= entity.PathFinder.Path.Length)
            {
                return false;
            }

            Int32 nextPointIndex = entity.NextPointIndex;

            var stairs = entity.PathFinder.Path[nextPointIndex].Node.GetStairs();

            if (stairs != null)
            {
                if (stairs.transform.position.y < entity.CachedTransform.position.y)
                {
                    return true;
                }
            }

            return false;
        }

        public static Boolean TransitionTry(Unit entity)
        {
            if (TransitionCheck(entity) == true)
            {
                entity.Fsm.ChangeState(MovingObject.States.ClimbDownStairs);
                return true;
            }
            return false;
        }
    }
}
