/*
 * Lifts a unit one tile up onto a platform. Enter turns the unit when the next point lies at least
 * half a unit away in x. When the next node has a lever, it picks a sideways shift and eases the
 * target x by it. Unless the unit just turned, it then walks the unit to 1.1 units in front of the
 * platform on z. Once the climb animation starts, a coroutine waits, snaps the unit to the ground,
 * moves it onto its target, consumes a step and goes Idle. TransitionTry fires only for a platform
 * exactly one unit up that shares x or z with the current node.
 */
using System;
using System.Collections;
using TiledObjects.Patterns;
using UnityEngine;
using Universal.Common;
using Universal.Patterns;
using Common;

namespace TiledObjects.MovingObjects
{
    public class UnitClimbUpPlatform : FSMState<Unit, MovingObject.States>
    {
        /// <summary>
        /// +0.5, -0.5 or 0 as chosen by DetectLever; Enter resets it to 0.
        /// </summary>
        private Single _jumpHorizontalOffset;
        /// <summary>
        /// Set when HandleTargetRot turned the unit; GetClose then skips the approach walk.
        /// </summary>
        private Boolean _targetRot;
        private TiledObject _platform;
        /// <summary>
        /// Enter overwrites this with 1 each time, so OnClimbUpDone waits 1 s.
        /// </summary>
        private Single _delay = .8f;

        public UnitClimbUpPlatform() : base()
        {
        }

        public override MovingObject.States StateID
        {
            get { return MovingObject.States.ClimbUpPlaform; }
        }

        /// <summary>
        /// Unlike the ladder version, this checks only that a neighbouring grid node exists, not
        /// whether it is occupied. The right side is preferred.
        /// </summary>
        void DetectLever()
        {
            if (entity.NextPointIndex < entity.PathFinder.Path.Length)
            {
                if (entity.PathFinder.HasLeverAtNode(entity.PathFinder.Path[entity.NextPointIndex].Node) == true)
                {
                    AI.Node right = entity.PathFinder.Grid.GetNodeAtWorldPosition(entity.PathFinder.Path[entity.NextPointIndex].Node.Position + Vector3.right);
                    if (right != null)
                    {
                        _jumpHorizontalOffset = 0.5f;
                        entity.Animator.IsMirror = true;
                        return;
                    }

                    AI.Node left = entity.PathFinder.Grid.GetNodeAtWorldPosition(entity.PathFinder.Path[entity.NextPointIndex].Node.Position - Vector3.right);
                    if (left != null)
                    {
                        _jumpHorizontalOffset = -0.5f;
                        entity.Animator.IsMirror = false;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Eases entity.Target.x instead of the unit's position, closing 10 × deltaTime of the gap
        /// per frame. There is no final snap, so it can stop up to 0.01 short.
        /// </summary>
        IEnumerator MoveTargetByX()
        {
            Single finalX = entity.Target.x + _jumpHorizontalOffset;

            while (Mathf.Abs(entity.Target.x - finalX) > 0.01f)
            {
                entity.Target.x = Mathf.Lerp(entity.Target.x, finalX, Time.deltaTime * 10f);
                yield return Globals.Instance.NextFrameWaiter;
            }
        }

        public override void Enter(object arg = null)
        {
            // An 'as' cast, so another argument type becomes null; only the walk in GetClose reads
            // it.
            _platform = arg as TiledObject;
            _jumpHorizontalOffset = 0f;
            _delay = 1f;
            _targetRot = false;

            entity.Animator.FinishRun();

            HandleTargetRot();
            DetectLever();

            if (_jumpHorizontalOffset != 0)
            {
                entity.StartCoroutine(MoveTargetByX());
            }

            GetClose();
        }

        void GetClose()
        {
            if (_targetRot == false)
            {
                entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, true);
                Vector3 target = entity.CachedTransform.position;
                // Keeps the unit's x and y and aims 1.1 units below the platform's z.
                target.z = _platform.transform.position.z - 1.1f;

                entity.MoveTo(target, Unit.RunSpeed, (tweener) =>
                {
                    OnClose();
                });
            }
            else
            {
                OnClose();
            }
        }

        void OnClose()
        {
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, false);
            entity.Animator.ClimbUpPlatform();
            entity.StartCoroutine(OnClimbUpDone());
        }

        /// <summary>
        /// Turns to 180 when the next point is to the right and to 0 when it is to the left, the
        /// reverse of UnitClimbDownPlatform's values. An x offset under 0.5 leaves both the heading
        /// and _targetRot unchanged.
        /// </summary>
        void HandleTargetRot()
        {
            Int32 nextPointIndex = entity.NextPointIndex;
            if (Mathf.Abs(entity.PathFinder.Path[nextPointIndex].Point.x - entity.CachedTransform.position.x) < 0.5f)
            {
                return;
            }

            if (entity.PathFinder.Path[nextPointIndex].Point.x > entity.CachedTransform.position.x)
            {
                entity.CachedTransform.SetYEulerRotationAngle(180f);
                _targetRot = true;
                return;
            }

            if (entity.PathFinder.Path[nextPointIndex].Point.x < entity.CachedTransform.position.x)
            {
                entity.CachedTransform.SetYEulerRotationAngle(0);
                _targetRot = true;
            }
        }

        /// <summary>
        /// The target z always follows the unit's z. The target x also follows the unit except near
        /// yaw 90 or 270, where it is kept.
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

            if ((entity.CachedTransform.localEulerAngles.y.WithinRange(269, 271)))
            {
                return;
            }

            if ((entity.CachedTransform.localEulerAngles.y.WithinRange(89, 91)))
            {
                return;
            }

            entity.Target.x = entity.CachedTransform.position.x;
        }

        IEnumerator OnClimbUpDone()
        {
            yield return new WaitForSeconds(_delay);
            entity.GetController().ClampOnGround();
            entity.Animator.FinishClimbUpPlatform();

            HandleTargetPos();
            // Moves the unit onto the target point after the ground clamp, so the unit ends at the
            // target's height.
            entity.CachedTransform.position = new Vector3(entity.Target.x, entity.Target.y, entity.Target.z);

            entity.GetController().ConsumeStep(true);

            // Rounds x to a whole unit, which absorbs any gap MoveTargetByX left after a lever
            // shift.
            if (_jumpHorizontalOffset != 0)
            {
                entity.CachedTransform.SetX(Mathf.Round(entity.CachedTransform.position.x));
            }
            entity.Fsm.ChangeState(MovingObject.States.Idle);
        }

        public static Boolean TransitionTry(Unit entity)
        {
            if (entity.PathFinder.IsEmpty == true || entity.NextPointIndex >= entity.PathFinder.Path.Length)
            {
                return false;
            }

            Int32 nextPointIndex = entity.NextPointIndex;
            var currentNode = entity.GetController().EntityNode;
            var nextNode = entity.PathFinder.Path[nextPointIndex].Node;

            if ((Boolean)currentNode == false) //wrong point index is supplied..
            {
                return false;
            }

            if ((Boolean)nextNode == false) //wrong point index is supplied..
            {
                return false;
            }

            // The current and next nodes must share either z or x.
            if (currentNode.Position.z == nextNode.Position.z || currentNode.Position.x == nextNode.Position.x) //npc has to be on the same Z plane w point..
            {
                if (nextNode.HasPlatform())
                {
                    // Exact float test for a rise of one unit.
                    if (nextNode.Position.y - currentNode.Position.y == 1)
                    {
                        entity.Fsm.ChangeState(MovingObject.States.ClimbUpPlaform, nextNode.GetPlatform());
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
