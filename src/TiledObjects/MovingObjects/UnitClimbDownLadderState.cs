/*
 * Drives a unit down a ladder as one state of its finite-state machine. Enter either resumes from
 * a ladder-idle pose or first walks the unit to the ladder step passed as the argument, turns it
 * and starts the climb-down animation. Each animation-done event waits briefly, consumes a path
 * step and then either plays another climb-down cycle or, once the unit is within half a unit of
 * the ladder bottom, switches the animator to the landing clip. The platform-landed event then
 * snaps the unit to the ground and returns it to Idle. Exit removes both animator handlers that
 * Enter adds.
 */
using System;
using System.Collections;
using TiledObjects.Patterns;
using UnityEngine;

namespace TiledObjects.MovingObjects
{
    public class UnitClimbDownLadderState : FSMState<Unit, MovingObject.States>
    {
        /// <summary>
        /// Set when Enter resumes from a ladder-idle pose; StartClimbDownLoop then skips its
        /// initial ConsumeStep.
        /// </summary>
        private bool _wasLadderIdle;
        /// <summary>
        /// The ladder step passed to Enter; GetClose uses its position and forward axis to place
        /// the approach target.
        /// </summary>
        private TiledObject _ladderStep;
        /// <summary>
        /// Path index of the ladder bottom from the controller; -1 means none was found, and Enter
        /// then leaves for Idle.
        /// </summary>
        private int _ladderEndIndex = -1;

        public UnitClimbDownLadderState() : base()
        {

        }

        public override void Enter(object arg = null)
        {
            // A direct cast, so an argument of another type throws here, while null is accepted.
            _ladderStep = (TiledObject)arg;

            // Both handlers are removed in Exit; otherwise animation events fired in later states
            // would still drive this climb.
            entity.Animator.OnAnimationDoneEvent += On1MPassed;
            entity.Animator.OnPlatformLandedEvent += OnPlatformLanded;

            _wasLadderIdle = false;
            // Must be fetched before anything reads HowFarFromBottom, which indexes the path with
            // it.
            _ladderEndIndex = entity.GetController().FetchLadderBottomIndex();

            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_UP, false);
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, false);

            // With no ladder bottom on the path, the climb is abandoned: the path is cleared and
            // the unit goes Idle.
            if (_ladderEndIndex == -1)
            {
                entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_DOWN, false);

                entity.PathFinder.ClearPath();
                entity.Fsm.ChangeState(MovingObject.States.Idle);
                return;
            }

            // A unit already hanging on the ladder continues from there; otherwise it walks to the
            // ladder first.
            if (TryResumeClimbDown() == false)
            {
                GetClose();
            }
        }

        void GetClose()
        {
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, true);
            // The target is 0.05 units along the step's forward axis, at the unit's own height so
            // the approach is level. Example: a step at (3, 2, 5) facing +z gives the target (3,
            // unitY, 5.05).
            entity.Target = _ladderStep.transform.position + (_ladderStep.transform.TransformDirection(Vector3.forward) * 0.05f);
            entity.Target.y = entity.CachedTransform.position.y;

            // When the move completes, the run flag is cleared and the descent begins.
            entity.MoveToNextTarget(Unit.RunSpeed, (tweener) =>
            {
                entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, false);
                ClimbDownPlatform();
            }, true);
        }

        /// <summary>
        /// Raised by the animator at the end of the landing clip that LandOnPlatform starts.
        /// </summary>
        void OnPlatformLanded()
        {
            entity.Fsm.ChangeState(MovingObject.States.Idle);
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_END_DOWN, false);
            entity.GetController().ClampOnGround();
        }

        public override void Exit()
        {
            entity.Animator.OnAnimationDoneEvent -= On1MPassed;
            entity.Animator.OnPlatformLandedEvent -= OnPlatformLanded;
        }

        /// <summary>
        /// Fired at the end of each climb-down cycle; the next step runs in a coroutine after 0.01
        /// s.
        /// </summary>
        void On1MPassed()
        {
            entity.StartCoroutine(OnStepClimbedDown(0.01f));
        }

        void ClimbDownPlatform()
        {
            // Turns the unit to the ladder's yaw plus 90 degrees at the next path point, keeping
            // its x and z rotation.
            entity.CachedTransform.localEulerAngles = new Vector3(entity.CachedTransform.localEulerAngles.x, entity.PathFinder.Path[entity.NextPointIndex].Node.GetLadder().transform.localEulerAngles.y + 90, entity.CachedTransform.localEulerAngles.z);
            entity.Animator.StartClimbDownLadder();

            // One step is consumed now and another in OnStepClimbedDown after the 1 s wait.
            entity.GetController().ConsumeStep(false);
            entity.StartCoroutine(OnStepClimbedDown(1f));
        }

        bool TryResumeClimbDown()
        {
            if (entity.Animator.IsLadderIdle() == true)
            {
                _wasLadderIdle = true;
                entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_IDLE, false);
                entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_DOWN, true);
                StartClimbDownLoop();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Vertical distance from the unit to half a unit below the bottom node. Example: bottom
        /// node y 3 and unit y 4 give |3 - 0.5 - 4| = 1.5.
        /// </summary>
        float HowFarFromBottom
        {
            get
            {
                return Mathf.Abs(entity.PathFinder.Path[_ladderEndIndex].Node.Position.y - 0.5f - entity.CachedTransform.position.y);
            }
        }

        void StartClimbDownLoop()
        {
            // A resumed climb skips this extra ConsumeStep.
            if (_wasLadderIdle == false)
            {
                entity.GetController().ConsumeStep(false);
            }
            ClimbDownStep();
        }

        void ClimbDownStep()
        {
            // If the controller reports the unit cannot move, it hangs in ladder idle and the
            // state goes Idle. TransitionTry can later re-enter this state through its
            // IsLadderIdle check.
            if (entity.GetController().CanMove() == true)
            {
                if (CheckReachingLadderBottom() == true)
                {
                    LandOnPlatform();
                }
                else
                {
                    // Restarts the clip at time 0 on layer 0, so every step plays a full cycle.
                    entity.Animator.Animator.Play(UnitAnimator.AnimationsHashes.LADDER_DOWN, 0, 0.0f);
                    entity.Animator.ClimbDownLadder();
                }
            }
            else
            {
                // Reached dead end, Awww...
                entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_IDLE, true);
                entity.Fsm.ChangeState(MovingObject.States.Idle);
            }
        }

        void LandOnPlatform()
        {
            // Swapping LADDER_DOWN for LADDER_END_DOWN starts the landing clip whose end raises
            // OnPlatformLanded.
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_DOWN, false);
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_END_DOWN, true);
        }

        bool CheckReachingLadderBottom()
        {
            // Example: bottom node y 3 and unit y 2.9 give |2.5 - 2.9| = 0.4, so the bottom counts
            // as reached.
            if (HowFarFromBottom <= 0.5f)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Shared by ClimbDownPlatform (1 s wait) and On1MPassed (0.01 s wait). Each run consumes
        /// one step before it checks for the bottom.
        /// </summary>
        IEnumerator OnStepClimbedDown(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_START_DOWN, false);
            entity.Animator.IsMirror = false;

            entity.GetController().ConsumeStep(false);

            if (CheckReachingLadderBottom() == true)
            {
                LandOnPlatform();
            }
            else
            {
                ClimbDownStep();
            }
        }

        public override MovingObject.States StateID
        {
            get { return MovingObject.States.ClimbDownLadder; }
        }

        /// <summary>
        /// Switches to this state when the next point has a ladder top, or the unit already hangs
        /// on a ladder, and that point lies below the unit's visual center. In the idle case the
        /// ladder argument may be null.
        /// </summary>
        public static bool TransitionTry(Unit entity)
        {
            // Keeps the index used below inside the path.
            if (entity.PathFinder.IsEmpty == true || entity.NextPointIndex >= entity.PathFinder.Path.Length)
            {
                return false;
            }

            Int32 nextPointIndex = entity.NextPointIndex;
            TiledObject ladder = entity.PathFinder.Path[nextPointIndex].Node.GetLadderTop();

            if (ladder != null || entity.Animator.IsLadderIdle())
            {
                if (entity.PathFinder.Path[nextPointIndex].Point.y < entity.VisualYCenter)
                {
                    // A unit coming off stairs has its target pulled back 0.65 units on z before
                    // the switch.
                    if (entity.Fsm.CurrentState.StateID == MovingObject.States.ClimbDownStairs)
                    {
                        entity.Target.z -= 0.65f;
                    }
                    entity.Fsm.ChangeState(MovingObject.States.ClimbDownLadder, ladder);
                    return true;
                }
            }

            return false;
        }
    }
}
