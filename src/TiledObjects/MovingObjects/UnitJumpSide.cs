/*
 * Jumps the Girl unit sideways to a platform two or three nodes away, to the side given by her
 * mirror flag. TransitionTry checks eligibility and picks the nearest usable landing node, passing
 * a bool that marks the two-node jump. Enter feeds that bool to the animator, marks the
 * controller's feature as consumed, and plays a matching grunt after 0.2 seconds. When the
 * animation ends, the unit is clamped to the ground and returned to Idle one frame later.
 */
using System.Collections;
using AI;
using Common;
using GamePlay;
using LeopotamGroup.FX;
using TiledObjects.Patterns;
using Universal.Patterns;
using UnityEngine;
using States = TiledObjects.MovingObjects.MovingObject.States;

namespace TiledObjects.MovingObjects
{
    public class UnitJumpSide : FSMState<Unit, States>
    {
        private AudioClip _jumpSide2M;
        private AudioClip _jumpSide3M;
        private bool _is2M;

        #region Properties
        public override States StateID
        {
            get { return States.JumpSide; }
        }
        #endregion

        /// <summary>
        /// Both clips are loaded when the entity is registered and reused by each jump.
        /// </summary>
        protected override void OnEntityRegistered()
        {
            _jumpSide2M = Resources.Load<AudioClip>("Sfx/Layla/female attack grunt fight 2");
            _jumpSide3M = Resources.Load<AudioClip>("Sfx/Layla/female attack grunt fight 3");
        }
        public override void Enter(object arg = null)
        {
            // Setting this flag makes TransitionTry refuse further side jumps until something else
            // clears it.
            entity.GetController().IsFeatureConsumed = true;
            entity.Animator.OnAnimationDoneEvent += OnJumped;
            // Enter requires a bool argument; the unboxing cast throws on null or any other type.
            _is2M = (bool)arg;
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.Is2m, _is2M);
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.JUMP_SIDE, true);
            entity.StartCoroutine(DelayPlaySound(.2f));
        }
        private IEnumerator DelayPlaySound(float delaySeconds)
        {
            yield return new WaitForSeconds(delaySeconds);
            if (_is2M)
            {
                SoundManager.Instance.PlayFX(_jumpSide2M);
            }
            else
            {
                SoundManager.Instance.PlayFX(_jumpSide3M);
            }
        }
        public override void Exit()
        {
            entity.Animator.OnAnimationDoneEvent -= OnJumped;
        }

        private void OnJumped()
        {
            entity.StartCoroutine(OnJumpedRoutine());
        }

        private IEnumerator OnJumpedRoutine()
        {
            yield return Globals.Instance.NextFrameWaiter;
            entity.GetController().ClampOnGround();
            entity.Animator.Animator.SetBool(UnitAnimator.Parameters.JUMP_SIDE, false);
            entity.Fsm.ChangeState(States.Idle);
        }

        public static bool TransitionTry(Unit entity)
        {
            // Only Girl units in their plain idle animation, with the feature still available,
            // qualify.
            if (entity.Type != Unit.UnitType.Girl || !entity.Animator.IsIdle() || entity.GetController().IsFeatureConsumed)
            {
                return false;
            }
            AI.Grid grid = LevelBuilder.Map .Instance.GetComponent<AI.Grid>();
            Node currentNode = entity.GetController().EntityNode;
            if (currentNode == null || !currentNode.HasPlatform())
            {
                return false;
            }
            // Tries the nodes 2 and then 3 away. A candidate is rejected if missing, without a
            // platform, or holding a stair. is2m turns false only after the first one fails; e.g.
            // nothing usable at 2 but a platform at 3 gives a three-node jump with is2m false.
            bool is2m = true;
            Node seekNode = grid.GetNeighborNode(currentNode, new Universal.Math.Vector3i(entity.Animator.IsMirror ? -2 : 2, 0, 0));
            Node nextSeekNode = grid.GetNeighborNode(currentNode, new Universal.Math.Vector3i(entity.Animator.IsMirror ? -3 : 3, 0, 0));
            Node[] seekValues = new Node[]
            {
                seekNode, nextSeekNode
            };
            Node targetNode = null;
            for (int i = 0; i < seekValues.Length; i++)
            {
                targetNode = seekValues[i];
                if (targetNode == null || !targetNode.HasPlatform() || targetNode.HasStair())
                {
                    targetNode = null;
                }
                else
                {
                    break;
                }
                is2m = false;
            }
            if (targetNode == null)
            {
                return false;
            }
            // The landing cell must also be free of level blocks and props.
            if (Game.Instance.CurrentLevel.Blocks.Contains3D(targetNode.Position) || Game.Instance.CurrentLevel.Props.Contains3D(targetNode.Position))
            {
                return false;
            }
            entity.Fsm.ChangeState(States.JumpSide, is2m);
            return true;
        }
    }
}
