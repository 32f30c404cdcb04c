/*
 * Drops a unit to a lower platform on its path. TransitionTry looks at the next path node's
 * platform and uses IsJumpDownTarget to check it; it then enters this state with the platform
 * transform as argument. Enter aims two units lower, may offset the target for a lever beside the
 * landing node, and first steps the unit to one z in front of the platform when needed. It then
 * plays the jump animation. Drops of more than two units get an extra unit of descent at the
 * animation's midpoint. The state ends by clamping to the ground and returning to Idle.
 */
using System.Collections;
using AI;
using Common;
using GamePlay;
using TiledObjects.Patterns;
using Universal.Common;
using Universal.Math;
using Universal.Patterns;
using UnityEngine;
using States = TiledObjects.MovingObjects.MovingObject.States;

namespace TiledObjects.MovingObjects
{
    public class UnitJumpDownState : FSMState<Unit, States>
    {
        /// <summary>
        /// The platform passed to Enter; its z sets where the unit stands before jumping and its y
        /// decides whether the drop counts as three units.
        /// </summary>
        private Transform _targetTransform;
        /// <summary>
        /// True for drops of more than two units; it moves the finish from the animation-done event
        /// to the end of the extra midair descent.
        /// </summary>
        private bool _is3MDown;
        /// <summary>
        /// Horizontal shift of +0.5 or -0.5 applied during the jump when a lever sits beside the
        /// landing node; zero otherwise.
        /// </summary>
        private float _jumpHorizontalOffset;
        #region Properties
        public override States StateID
        {
            get { return States.JumpDown; }
        }
        #endregion

        public override void Enter(object arg = null)
        {
            _is3MDown = false;
            _jumpHorizontalOffset = 0;
            // Enter needs a Transform argument; TransitionTry passes the platform's transform.
            _targetTransform = (Transform)arg; //this the platform
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, false);
            entity.Animator.OnAnimationDoneEvent += OnJumpDownDone;
            entity.Animator.OnMidDoneEvent += OnMidInAir;
            // The target starts straight below, two units down, at the platform's depth;
            // RealizeLever may then shift its z.
            entity.Target.x = entity.CachedTransform.position.x;
            entity.Target.y = entity.CachedTransform.position.y - 2;
            entity.Target.z = _targetTransform.position.z;
            RealizeLever();
            // The jump only starts from exactly one unit in front of the platform in z. E.g.
            // platform z 4 needs the unit at z 5, so a unit at z 4.5 is first moved there and
            // OnReady starts the jump on arrival.
            if (entity.CachedTransform.position.z != _targetTransform.position.z + 1)
            {
                var targetPos = new Vector3(entity.CachedTransform.position.x, entity.CachedTransform.position.y,
                    _targetTransform.position.z + 1);
                entity.MoveTo(targetPos, 14, OnReady);
            }
            else
            {
                entity.StartCoroutine(DelayJump());
            }
        }

        private void OnMidInAir()
        {
            // Three-unit drops add one more unit of descent at the midpoint of the animation.
            if (_is3MDown)
            {
                entity.StartCoroutine(MoveTargetByY(-1));
            }
        }
        public override void Exit()
        {
            entity.Animator.OnAnimationDoneEvent -= OnJumpDownDone;
            entity.Animator.OnMidDoneEvent -= OnMidInAir;
        }

        /// <summary>
        /// If the next path node holds a lever, looks for a grid node one unit to its right, then
        /// to its left. The right side sets offset +0.5 with mirroring on; the left sets -0.5 with
        /// mirroring off. Either one pulls the target z 0.25 lower.
        /// </summary>
        private void RealizeLever()
        {
            // Keeps the Path lookups in range once the path has been walked to its end.
            if (entity.NextPointIndex < entity.PathFinder.Path.Length)
            {
                if (entity.PathFinder.HasLeverAtNode(entity.PathFinder.Path[entity.NextPointIndex].Node))
                {
                    var leverNode = entity.PathFinder.Grid.GetNodeAtWorldPosition(entity.PathFinder.Path[entity.NextPointIndex].Node.Position + Vector3.right);
                    if (leverNode != null)
                    {
                        _jumpHorizontalOffset = .5f;
                        entity.Animator.IsMirror = true;
                        entity.Target.z -= .25f;
                    }
                    else
                    {
                        leverNode = entity.PathFinder.Grid.GetNodeAtWorldPosition(entity.PathFinder.Path[entity.NextPointIndex].Node.Position - Vector3.right);
                        if (leverNode != null)
                        {
                            _jumpHorizontalOffset = -.5f;
                            entity.Animator.IsMirror = false;
                            entity.Target.z -= .25f;
                        }
                    }
                }
            }
        }
        private IEnumerator DelayedEnter()
        {
            yield return new WaitForSeconds(1);
        }
        private void OnReady(AbstractGoTween tweener)
        {
            entity.StartCoroutine(DelayJump());
        }

        /// <summary>
        /// Lowers the unit by 0.1 per frame until the distance is used up, ignoring the sign of dy,
        /// and only then finishes the jump. That is why three-unit drops do not finish on the
        /// animation-done event.
        /// </summary>
        private IEnumerator MoveTargetByY(float dy)
        {
            float dist = Mathf.Abs(dy);
            while (dist > 0)
            {
                entity.CachedTransform.AddDy(-1e-1f);
                dist -= 1e-1f;
                yield return Globals.Instance.NextFrameWaiter;
            }
            //delayed key frame that requires 3mdodown
            entity.StartCoroutine(JumpDownDoneRoutine());
        }
        /// <summary>
        /// Eases the target x toward the offset position by 10 × deltaTime of the remaining gap
        /// each frame, stopping within 0.01.
        /// </summary>
        private IEnumerator MoveTargetByX()
        {
            float finalX = entity.Target.x + _jumpHorizontalOffset;
            while (Mathf.Abs(entity.Target.x - finalX) > 1e-2f)
            {
                entity.Target.x = Mathf.Lerp(entity.Target.x, finalX, Time.deltaTime * 10);
                yield return Globals.Instance.NextFrameWaiter;
            }
        }
        /// <summary>
        /// Resets the camera offset and waits a frame before starting the animation, then consumes
        /// the whole turn. E.g. unit y 5 and platform y 2.5 differ by 2.5, more than 2, so it is a
        /// three-step drop.
        /// </summary>
        private IEnumerator DelayJump()
        {
            CameraFollow.Current.ResetOffset();

            yield return Globals.Instance.NextFrameWaiter;

            entity.Animator.JumpDown();
            float stepsDown = entity.CachedTransform.position.y - _targetTransform.position.y > 2 ? 3 : 2;
            entity.GetController().ConsumeTotalTurn();
            if (stepsDown > 2)
            {
                _is3MDown = true;
            }
            if (_jumpHorizontalOffset != 0)
            {
                entity.StartCoroutine(MoveTargetByX());
            }
        }
        /// <summary>
        /// Normal drops finish here; three-unit drops finish from MoveTargetByY instead.
        /// </summary>
        private void OnJumpDownDone()
        {
            if (!_is3MDown)
            {
                entity.StartCoroutine(JumpDownDoneRoutine());
            }
        }

        private IEnumerator JumpDownDoneRoutine()
        {
            yield return Globals.Instance.NextFrameWaiter;
            //NOTE : else the character is OUT of the state and is at idle state WHILE STILL IN AIR
            //this wont trigger the transition check because idle's exit check is on update

            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.JUMP_DOWN, false);

            // Removes the path marker at the same index that TransitionTry and RealizeLever read
            // for the landing node.
            Universal.Patterns.SingletonBehaviour<PathViewer>.Instance.RemovePathBallAt(entity.NextPointIndex);
            entity.GetController().ClampOnGround();


            entity.Fsm.ChangeState(States.Idle);
        }

        private static bool IsPlatformAt(Vector3 seekPosition)
        {
            AI.Grid grid = LevelBuilder.Map.Instance.GetComponent<AI.Grid>();
            Node node = grid.GetNodeAtWorldPosition(seekPosition);
            if (node != null && node.HasPlatform())
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// All conditions must hold: not on a ladder and a platform at the transform's node. The
        /// vertical gap must be exactly 1.5 or 2.5 and the z step from the unit's node exactly -0.5
        /// or -1. The x gap must be at most 0.6, and the transform must lie below the unit's visual
        /// centre. E.g. unit y 4 over a node at y 2.5 gives 1.5 and passes, a gap of 2 fails.
        /// </summary>
        public static bool IsJumpDownTarget(Transform transform, Unit entity)
        {
            if (entity.Animator.IsLadderIdle())
            {
                return false;
            }
            float stepsDown = -1;
            float forwardStep = 0;
            var seekNode = entity.PathFinder.Grid.GetNodeAtWorldPosition(transform.position);
            var entityNode = entity.GetController().EntityNode;
            if (seekNode != null && seekNode.HasPlatform())
            {
                stepsDown = Mathf.Abs(seekNode.Position.y - entity.CachedTransform.position.y);
                forwardStep = seekNode.Position.z - entityNode.Position.z;
                if (forwardStep == -.5f || forwardStep == -1)
                {
                    if (stepsDown == 1.5f || stepsDown == 2.5f)
                    {
                        if (Mathf.Abs(transform.position.x - entity.CachedTransform.position.x) <= .6f)
                        {
                            if (transform.position.y < entity.VisualYCenter)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Rejects when on a ladder, with an empty path, or when the next index is past the path
        /// end; otherwise it tests the next node's platform and enters JumpDown with its transform.
        /// </summary>
        public static bool TransitionTry(Unit entity)
        {
            if (entity.Animator.IsLadderIdle() || entity.PathFinder.IsEmpty || entity.NextPointIndex >= entity.PathFinder.Path.Length)
            {
                return false;
            }
            int seekIndex = entity.NextPointIndex;
            TiledObject platform = entity.PathFinder.Path[seekIndex].Node.GetPlatform();
            if (platform != null && IsJumpDownTarget(platform.transform, entity))
            {
                entity.Fsm.ChangeState(States.JumpDown, platform.transform);
                return true;
            }
            return false;
        }
    }
}
