/*
 * Drops a unit down one tile from a platform edge. Enter turns the unit toward the next path point
 * and starts the climb-down animation. The animation-done event finishes one frame later by
 * snapping the unit to the ground, syncing the target z, consuming a path step and returning to
 * Idle. TransitionTry picks this state when the next point is exactly half a unit below the unit
 * and holds a platform or a ladder bottom.
 */
using System;
using System.Collections;
using TiledObjects.Patterns;
using Universal.Common;
using Universal.Patterns;
using UnityEngine;
using Common;

namespace TiledObjects.MovingObjects
{
    public class UnitClimbDownPlatform : FSMState<Unit, MovingObject.States>
    {
        public UnitClimbDownPlatform() : base()
        {

        }

        public override MovingObject.States StateID
        {
            get { return MovingObject.States.ClimbDownPlatform; }
        }

        /// <summary>
        /// Sets the yaw from the x offset to the next point. An offset under 0.5 in size keeps the
        /// current heading, an offset above 0.5 gives 360 degrees, and otherwise the yaw is 180
        /// degrees. Example: delta -1.2 gives 180.
        /// </summary>
        void HandleTargetRot()
        {
            Int32 nextPointIndex = entity.NextPointIndex;
            Single delta = entity.PathFinder.Path[nextPointIndex].Point.x - entity.CachedTransform.position.x;
            if (Mathf.Abs(delta) < 0.5f)
            {
                return;
            }

            if (delta > 0.5f)
            {
                entity.CachedTransform.SetYEulerRotationAngle(360f);
                return;
            }

            if (delta < 0.5f)
            {
                entity.CachedTransform.SetYEulerRotationAngle(180f);
                return;
            }
        }

        public override void Enter(object arg = null)
        {
            // Removed in Exit, so the handler fires only while this state is active.
            entity.Animator.OnAnimationDoneEvent += OnAnimationDone;

            entity.Animator.FinishRun();

            HandleTargetRot();
            entity.Animator.ClimbDownPlatform();
        }

        void OnAnimationDone()
        {
            entity.StartCoroutine(PlatformClimbedDownDone());
        }

        IEnumerator PlatformClimbedDownDone()
        {
            // Clamping waits one frame after the animation-done event.
            yield return Globals.Instance.NextFrameWaiter;
            entity.GetController().ClampOnGround();
            entity.Animator.FinishClimbDownPlatform();
            HandleTargetPos();
            entity.GetController().ConsumeStep(false);
            entity.Fsm.ChangeState(MovingObject.States.Idle);
        }

        public override void Exit()
        {
            entity.Animator.OnAnimationDoneEvent -= OnAnimationDone;
        }

        /// <summary>
        /// Both branches assign the same value, so the target z follows the unit's z whatever its
        /// yaw.
        /// </summary>
        void HandleTargetPos()
        {
            if (entity.CachedTransform.localEulerAngles.y == 0)
            {
                entity.Target.z = entity.CachedTransform.position.z;
            }
            else
            {
                entity.Target.z = entity.CachedTransform.position.z;
            }
        }

        public static bool TransitionTry(Unit entity)
        {
            if (entity.PathFinder.IsEmpty == true || entity.NextPointIndex >= entity.PathFinder.Path.Length)
            {
                UnityEngine.Debug.Log("Null path in UnitCLimbDownPlatform....");
                return false;
            }

            Int32 nextPointIndex = entity.NextPointIndex;

            // An exact float comparison, so this matches only when the two heights differ by
            // exactly 0.5.
            if (entity.PathFinder.Path[nextPointIndex].Point.y == entity.CachedTransform.position.y - 0.5f)
            {
                if (entity.PathFinder.Path[nextPointIndex].Node.HasPlatform() || entity.PathFinder.Path[nextPointIndex].Node.HasLadderBottom())
                {
                    entity.Fsm.ChangeState(MovingObject.States.ClimbDownPlatform);
                    return true;
                }
            }

            return false;
        }
    }
}
