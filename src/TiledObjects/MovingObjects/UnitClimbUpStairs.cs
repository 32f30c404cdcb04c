/*
 * Runs a unit up a staircase as one state of its state machine. TransitionTry enters it when the
 * current or next path node has stairs and the target lies above the unit, passing in the stairs
 * object. Enter sets animator flags, takes its Z from the stairs and calls ConsumeStep once, or
 * twice for 2m stairs. When the climb animation ends, the unit runs sideways to the next node's x.
 * A coroutine then clears the flags, waits a frame, clamps to the ground and returns to Idle.
 */
using System.Collections;
using Universal.Patterns;
using Common;
using Universal.Common;
using UnityEngine;

namespace TiledObjects.MovingObjects
{
    public class UnitClimbUpStairs : Patterns.FSMState<Unit, MovingObject.States>
    {
        bool _is2mStairs;
        TiledObject _stairs;

        public override void Enter(object arg = null)
        {
            _stairs = (TiledObject)arg;

            // Either end of the current path segment having a 2m stair selects the taller climb.
            _is2mStairs = entity.PathFinder.Path[entity.CurrentPointIndex].Node.HasStair2m()  || entity.PathFinder.Path[entity.NextPointIndex].Node.HasStair2m();
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.Is2m, _is2mStairs);
            entity.Animator.AdjustDirection();

            // The stairs object must have at least one child, whose Z the unit adopts.
            entity.CachedTransform.SetZ(_stairs.transform.GetChild(0).transform.position.z);

            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.STAIRS_UP_START, true);
            // Removed again in Exit, so OnClimbDone fires only while this state is active.
            entity.Animator.OnAnimationDoneEvent += OnClimbDone;
            ClimbUpStairs();
        }

        void OnClimbDone()
        {
            GetClose();
        }

        void GetClose()
        {
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, true);

            // Y and Z stay as they are and only X changes, so this final run is horizontal.
            entity.Target = entity.CachedTransform.position;
            entity.Target.x = entity.PathFinder.Path[entity.NextPointIndex].Node.Position.x;

            entity.MoveToNextTarget(Unit.RunSpeed, tweener =>
            {
                entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, false);
                entity.StartCoroutine(OnStairsClimbed());

            }, false);
        }

        public override void Exit()
        {
            entity.Animator.OnAnimationDoneEvent -= OnClimbDone;
        }
        IEnumerator OnStairsClimbed()
        {
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.STAIRS_UP_START, false);
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, false);

            entity.GetController().ConsumeStep(false);

            yield return Globals.Instance.NextFrameWaiter;

            entity.GetController().ClampOnGround();

            // Syncs the target's Z with the one Enter set from the stairs.
            entity.Target.z = entity.CachedTransform.position.z;
            entity.Fsm.ChangeState(MovingObject.States.Idle);
        }
        public override MovingObject.States StateID
        {
            get
            {
                return MovingObject.States.ClimbUpStairs;
            }
        }
        void ClimbUpStairs()
        {
            entity.GetController().ConsumeStep(false);

            if (_is2mStairs)
            {
                entity.GetController().ConsumeStep(false);
            }
        }
        static bool TransitionCheck(Unit entity)
        {
            // Guards the path indexing below against an empty path or one already at its end.
            if (entity.PathFinder.IsEmpty || entity.NextPointIndex >= entity.PathFinder.Path.Length)
            {
                return false;
            }
            int pathIndex = entity.NextPointIndex;
            if (entity.GetController().CanMove())
            {
                if (entity.PathFinder.Path[pathIndex].Node.HasStair() || entity.PathFinder.Path[entity.CurrentPointIndex].Node.HasStair())
                {
                    // Only upward targets qualify.
                    if(entity.Target.y > entity.CachedTransform.position.y)
                        return true;
                }
            }
            return false;
        }
        public static bool TransitionTry(Unit entity)
        {
            if (UnitClimbUpStairs.TransitionCheck(entity))
            {
                // Uses the next node's stairs, or the current node's when that returns null.
                entity.Fsm.ChangeState(MovingObject.States.ClimbUpStairs,entity.PathFinder.Path[entity.NextPointIndex].Node.GetStairs() ?? entity.PathFinder.Path[entity.CurrentPointIndex].Node.GetStairs());
                return true;
            }
            return false;
        }
    }
}
