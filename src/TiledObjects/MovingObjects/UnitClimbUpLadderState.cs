/*
 * Climbs a unit up a ladder as one state of its finite-state machine. Enter fetches the ladder top
 * index, then either walks to the ladder step passed as the argument, holds the ladder for 0.5 s
 * and starts climbing, or resumes from a ladder-idle pose. Each animation-done event consumes a
 * path step and shortly after plays another climb cycle, until the unit is within 2 units of the
 * top. ClimbFinalStep then starts the finishing animation and may shift the unit sideways beside a
 * lever. The platform-landed event consumes two more steps and, two frames later, snaps the unit
 * to the ground, adjusts its target and goes Idle.
 */
using System;
using System.Collections;
using Common;
using GamePlay;
using TiledObjects.Patterns;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Universal.Common;
using Universal.Patterns;

namespace TiledObjects.MovingObjects
{
    public class UnitClimbUpLadderState : FSMState<Unit, MovingObject.States>
    {
        /// <summary>
        /// True until the first climb cycle; ClimbUpStep skips the clip restart on that cycle and
        /// only calls ClimbUpLadder.
        /// </summary>
        private bool _first = true;
        /// <summary>
        /// Path index of the ladder top; -1 makes Enter cancel the climb.
        /// </summary>
        private Int32 _ladderTopIndex;
        /// <summary>
        /// Sideways shift of +0.5 or -0.5 set by DetectLever; Enter resets it to 0, which means no
        /// shift.
        /// </summary>
        private Single _jumpHorizontalOffset;
        /// <summary>
        /// Set by DetectLever together with a non-zero offset; MoveTargetByX reads its z every
        /// frame.
        /// </summary>
        private Lever _lever;
        private TiledObject _ladderStep;

        public UnitClimbUpLadderState() : base()
        {

        }

        public override void Enter(object arg = null)
        {
            // An 'as' cast, so an argument of another type becomes null here.
            _ladderStep = arg as TiledObject;
            _first = true;
            RegisterAnimationEvents();

            _jumpHorizontalOffset = 0f;
            _ladderTopIndex = entity.GetController().FetchLadderTopIndex();

            entity.Animator.FinishClimbDownLadder();

            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, false);

            // With no ladder top on the path, the climb is cancelled: the path is cleared and the
            // unit goes Idle.
            if (_ladderTopIndex == -1)
            {
                Debug.Log("Cancelling Climbup Ladder...");
                entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_UP, false);
                entity.PathFinder.ClearPath();
                entity.Fsm.ChangeState(MovingObject.States.Idle);
            }
            else
            {
                // A unit not yet on the ladder walks to it; one hanging in ladder idle resumes in
                // place.
                if (entity.Animator.IsLadderIdle() == false)
                {
                    GetClose();
                }
                else
                {
                    TryResumeClimbUp();
                }
            }
        }

        void RegisterAnimationEvents()
        {
            entity.Animator.OnAnimationDoneEvent += On1MeterPassed;
            entity.Animator.OnPlatformLandedEvent += OnPlatformLanded;
        }

        void DeRegisterAnimationEvents()
        {
            entity.Animator.OnAnimationDoneEvent -= On1MeterPassed;
            entity.Animator.OnPlatformLandedEvent -= OnPlatformLanded;
        }

        /// <summary>
        /// Consumes two steps on landing and passes true, unlike the false used for each rung.
        /// </summary>
        void OnPlatformLanded()
        {
            entity.GetController().ConsumeStep(true);
            entity.GetController().ConsumeStep(true);

            entity.StartCoroutine(PlatformLandedRoutine());
        }

        /// <summary>
        /// Waits two frames before clamping to the ground and correcting the target.
        /// </summary>
        IEnumerator PlatformLandedRoutine()
        {
            yield return Globals.Instance.NextFrameWaiter;
            yield return Globals.Instance.NextFrameWaiter;
            entity.GetController().ClampOnGround();
            FixTarget();
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_END_UP, false);
            entity.Fsm.ChangeState(MovingObject.States.Idle);
        }

        void GetClose()
        {
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, true);
            // The target is OffsetFromLadder units behind the step along its forward axis, at the
            // unit's height. The descent instead places its target 0.05 units in front of the
            // step.
            entity.Target = _ladderStep.transform.position - (_ladderStep.transform.TransformDirection(Vector3.forward) * entity.OffsetFromLadder);
            entity.Target.y = entity.CachedTransform.position.y;

            // On arrival the unit stops running, grabs the ladder and, after StartClimbUp's 0.5 s
            // wait, lets go and climbs.
            entity.MoveToNextTarget(Unit.RunSpeed, (tweener) =>
            {
                entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, false);
                entity.Animator.HoldLadder();
                entity.StartCoroutine(StartClimbUp());
            }, false);
        }

        /// <summary>
        /// Vertical distance from the ladder top node to the unit; ClimbUpStep finishes once it is
        /// 2 or less. Example: top y 6 and unit y 3.5 give 2.5, so the unit climbs another cycle;
        /// at unit y 4 the result is 2, so it takes the final step.
        /// </summary>
        Single HowFarFromTop
        {
            get
            {
                return Mathf.Abs(entity.PathFinder.Path[_ladderTopIndex].Node.Position.y - entity.CachedTransform.position.y);
            }
        }

        /// <summary>
        /// Consumes the rung's step at once and starts the next cycle after 0.01 s.
        /// </summary>
        void On1MeterPassed()
        {
            entity.GetController().ConsumeStep(false);
            entity.StartCoroutine(OnStepClimbed(0.01f));
        }

        IEnumerator OnStepClimbed(Single seconds)
        {
            yield return new WaitForSeconds(seconds);
            ClimbUpStep();
        }

        /// <summary>
        /// The top counts as reached in either of two cases, and both remove the path ball at the
        /// next index. In the first, the next point is just past the ladder top and the visual
        /// center is within 0.2 of the target y. In the second, the point two ahead is within 2.5
        /// units vertically of the unit.
        /// </summary>
        Boolean IsReachedTopStep()
        {
            bool condition = _ladderTopIndex + 1 == entity.NextPointIndex && Mathf.Abs(entity.VisualYCenter - entity.Target.y) <= 0.2f;

            // Bounds guard for the NextPointIndex + 2 lookup.
            if (entity.PathFinder.Path.Length > 1 && entity.NextPointIndex + 2 < entity.PathFinder.Path.Length)
            {
                if (Mathf.Abs(entity.PathFinder.Path[entity.NextPointIndex + 2].Node.Position.y - entity.CachedTransform.position.y) <= 2.5f)
                {
                    condition = true;
                }
            }

            if (condition == true)
            {
                PathViewer.Instance.RemovePathBallAt(entity.NextPointIndex);
                return true;
            }

            // Exact float tests: the target is exactly one unit above the visual center, there is
            // no top index, or the center equals the top node's y.
            condition = entity.Target.y - entity.VisualYCenter == 1;

            if (condition == true)
            {
                return true;
            }

            return ((_ladderTopIndex == -1) || (entity.VisualYCenter == entity.PathFinder.Path[_ladderTopIndex].Node.Position.y));
        }

        void TryResumeClimbUp()
        {
            if (entity.Animator.IsLadderIdle() == true)
            {
                entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_IDLE, false);

                if (IsReachedTopStep() == true)
                {
                    ClimbFinalStep();
                }
                else
                {
                    ClimbUpStep();
                }
            }
        }

        /// <summary>
        /// Pairs with RegisterAnimationEvents in Enter and also clears LADDER_UP.
        /// </summary>
        public override void Exit()
        {
            DeRegisterAnimationEvents();
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_UP, false);
        }

        /// <summary>
        /// Eases the unit's x toward its start x plus the offset, closing 10 × deltaTime of the gap
        /// each frame, and pins z 0.25 in front of the lever. It snaps to the exact x once it is
        /// within 0.01. Example: x 4, offset 0.5 and deltaTime 0.02 move it to 4.1 on the first
        /// frame.
        /// </summary>
        IEnumerator MoveTargetByX()
        {
            Single finalX = entity.CachedTransform.position.x + _jumpHorizontalOffset;

            while (Mathf.Abs(entity.CachedTransform.position.x - finalX) > 0.01f)
            {
                entity.CachedTransform.SetX(Mathf.Lerp(entity.CachedTransform.position.x, finalX, Time.deltaTime * 10f));
                entity.CachedTransform.SetZ(_lever.transform.position.z - 0.25f);
                yield return Globals.Instance.NextFrameWaiter;
            }

            entity.CachedTransform.SetX(finalX);
        }

        /// <summary>
        /// Only acts when the next node has a lever. It checks the right side first: a grid node
        /// with no tiled object there gives +0.5 and a mirrored animation. Otherwise, including
        /// when the right side is blocked, it tries the left side for -0.5. If neither side
        /// qualifies, the offset stays 0.
        /// </summary>
        void DetectLever()
        {
            if (entity.NextPointIndex < entity.PathFinder.Path.Length)
            {
                if (entity.PathFinder.HasLeverAtNode(entity.PathFinder.Path[entity.NextPointIndex].Node) == true)
                {
                    _lever = entity.PathFinder.LeverLinks[entity.PathFinder.Path[entity.NextPointIndex].Node];

                    AI.Node right = entity.PathFinder.Grid.GetNodeAtWorldPosition(entity.PathFinder.Path[entity.NextPointIndex].Node.Position + Vector3.right);
                    if (right != null)
                    {
                        TiledObject tobject = Game.Instance.CurrentLevel.Blocks.GetContainerTiledObject(right.Position);
                        if (tobject == null)
                        {
                            _jumpHorizontalOffset = 0.5f;
                            entity.Animator.IsMirror = true;
                            return;
                        }
                        Debug.Log("can't climb up as there is blockages...");
                    }

                    AI.Node left = entity.PathFinder.Grid.GetNodeAtWorldPosition(entity.PathFinder.Path[entity.NextPointIndex].Node.Position - Vector3.right);
                    if (left != null)
                    {
                        TiledObject tobject = Game.Instance.CurrentLevel.Blocks.GetContainerTiledObject(left.Position);
                        if (tobject == null)
                        {
                            _jumpHorizontalOffset = -0.5f;
                            entity.Animator.IsMirror = false;
                        }
                        else
                        {
                            Debug.Log("can't climb up as there is blockages...");
                        }
                    }

                }
            }
        }

        /// <summary>
        /// After landing with a non-zero yaw, the target z follows the unit and x is nudged +0.25
        /// for yaw 269 to 271 or -0.1 for yaw 90 to 91. At yaw 0 the target x follows the unit's x.
        /// </summary>
        void FixTarget()
        {
              if (entity.CachedTransform.localEulerAngles.y != 0)
            {
                entity.Target.z = entity.CachedTransform.position.z;
                if (entity.CachedTransform.localEulerAngles.y.WithinRange(269f, 271f))
                {
                    entity.Target.x += 0.25f;
                }
                else if (entity.CachedTransform.localEulerAngles.y >= 90f)
                {
                    if (entity.CachedTransform.localEulerAngles.y <= (90 + 1f))
                    {
                        entity.Target.x -= 0.1f;
                    }
                }
            }
            else
            {
                entity.Target.x = entity.CachedTransform.position.x;
            }
        }

        public override MovingObject.States StateID
        {
            get { return MovingObject.States.ClimbUpLadder; }
        }

        void ClimbUpStep()
        {
            // If the controller reports the unit cannot move, it hangs in ladder idle and goes
            // Idle; TransitionTry's idle case can later resume the climb.
            if (entity.GetController().CanMove() == true)
            {
                if (HowFarFromTop <= 2f)
                {
                    ClimbFinalStep();
                }
                else
                {
                    // The first cycle is left to ClimbUpLadder; later cycles restart the clip at
                    // time 0 on layer 0.
                    if (!_first)
                    {
                        entity.Animator.Animator.Play(UnitAnimator.AnimationsHashes.LADDER_UP, 0, 0.0f);
                    }
                    else
                    {
                        _first = false;
                    }
                    entity.Animator.ClimbUpLadder();
                }
            }
            else
            {
                // Reached dead end, Awww...
                entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_IDLE, true);
                entity.Fsm.ChangeState(MovingObject.States.Idle);
            }
        }

        /// <summary>
        /// Mirroring is cleared before DetectLever, which may set it again for a right-side shift.
        /// </summary>
        void ClimbFinalStep()
        {
            entity.Animator.IsMirror = false;
            entity.Animator.FinishClimbUpLadder();

            DetectLever();

            // MoveTargetByX starts only when DetectLever found a lever side, so _lever is set
            // before the coroutine reads it.
            if (_jumpHorizontalOffset != 0)
            {
                entity.StartCoroutine(MoveTargetByX());
            }
        }

        IEnumerator StartClimbUp()
        {
            yield return new WaitForSeconds(0.5f);
            entity.Animator.UnHoldLadder();
            ClimbUpStep();
        }



        /// <summary>
        /// Accepts either of two cases. In the idle case the unit hangs on a ladder and the next
        /// point is at least 0.5 above its visual center. In the standard case the unit is off the
        /// ladder, the next node has a ladder, is higher than the unit, and is within 0.2 in x.
        /// </summary>
        public static bool TransitionTry(Unit entity)
        {
            if (entity.PathFinder.IsEmpty == true || entity.NextPointIndex >= entity.PathFinder.Path.Length)
            {
                return false;
            }
            Int32 nextPointIndex = entity.NextPointIndex;

            var idle = entity.Animator.IsLadderIdle() && entity.PathFinder.Path[nextPointIndex].Point.y - entity.VisualYCenter >= (0.5f);
            bool standard = entity.Animator.IsLadderIdle() == false && entity.PathFinder.Path[nextPointIndex].Node.HasLadder() == true &&
                 entity.PathFinder.Path[nextPointIndex].Point.y > entity.CachedTransform.position.y &&
                   Mathf.Abs(entity.PathFinder.Path[nextPointIndex].Point.x - entity.CachedTransform.position.x) < 0.2f;

            // The standard case is vetoed when the next node is a ladder bottom and the node after
            // it has no ladder.
            if (entity.PathFinder.Path[nextPointIndex].Node.HasLadderBottom() == true && nextPointIndex + 1 < entity.PathFinder.Path.Length &&
                entity.PathFinder.Path[nextPointIndex + 1].Node.HasLadder() == false)
            {
                standard = false;
            }

            // The standard case is also vetoed when the step from the previous point changes
            // height and moves more than 0.25 on z.
            if (nextPointIndex > 0)
            {
                Single zDiff = Mathf.Abs(entity.PathFinder.Path[nextPointIndex].Point.z - entity.PathFinder.Path[nextPointIndex - 1].Point.z);

                if (entity.PathFinder.Path[nextPointIndex].Point.y != entity.PathFinder.Path[nextPointIndex - 1].Point.y && zDiff > 0.25f)
                {
                    standard = false;
                }
            }

            // For the first point, the standard case is vetoed when the point is more than 1 above
            // the unit and over 0.5 away on z.
            if (nextPointIndex == 0)
            {
                Single yDiff = entity.PathFinder.Path[nextPointIndex].Point.y - entity.CachedTransform.position.y;
                Single zDiff = Mathf.Abs(entity.PathFinder.Path[nextPointIndex].Point.z - entity.CachedTransform.position.z);

                if (yDiff > 1 && zDiff > 0.5f)
                {
                    standard = false;
                }
            }

            if (idle || standard)
            {
                // When the next node is a ladder bottom, it must be the one the controller reports
                // as this ladder's bottom.
                if (standard && entity.PathFinder.Path[nextPointIndex].Node.HasLadderBottom())
                {
                    int ladderBottomIndex = entity.GetController().FetchLadderBottomIndex();
                    if (ladderBottomIndex != nextPointIndex)
                    {
                        return false;
                    }
                }

                // Only a unit not yet on the ladder is turned, to the ladder's yaw plus 90
                // degrees; a hanging unit keeps its facing.
                if (entity.Animator.IsLadderIdle() == false)
                {
                    entity.CachedTransform.localEulerAngles = new Vector3(entity.CachedTransform.localEulerAngles.x, entity.PathFinder.Path[nextPointIndex].Node.GetLadder().transform.localEulerAngles.y + 90, entity.CachedTransform.localEulerAngles.z);
                }
                // The ladder passed here becomes _ladderStep in Enter.
                entity.Fsm.ChangeState(MovingObject.States.ClimbUpLadder, entity.PathFinder.Path[nextPointIndex].Node.GetLadder());
                return true;
            }
            return false;
        }
    }
}
