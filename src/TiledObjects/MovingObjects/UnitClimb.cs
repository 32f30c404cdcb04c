/*
 * Runs the Brutal unit's climb onto a platform two or three units above it and one or two cells
 * ahead. TransitionTry checks the surrounding grid from the idle unit and switches the state
 * machine here, passing the chosen node. Enter records whether the climb is the tall one, and the
 * unit first tweens toward the platform along z. It then starts the climb clip and a grunt sound.
 * When the clip reports done, the unit waits a frame, is clamped to the ground, and goes back to
 * Idle. Exit removes the done handler.
 */
using GamePlay;
using System.Collections;
using AI;
using LeopotamGroup.FX;
using Universal.Patterns;
using UnityEngine;

namespace TiledObjects.MovingObjects
{
  public class UnitClimb : Patterns.FSMState<Unit, MovingObject.States>
  {
    private Node _targetNode;
    private bool _is3M;
    private AudioClip _climbup2M;
    private AudioClip _climbup3M;

    /// <summary>
    /// Loaded once when the state is registered, not on every climb.
    /// </summary>
    protected override void OnEntityRegistered()
    {
      this._climbup2M = Resources.Load<AudioClip>("Sfx/Dwayne/Male Grunt 01");
      this._climbup3M = Resources.Load<AudioClip>("Sfx/Dwayne/Male Grunt 02");
    }

    public override MovingObject.States StateID => MovingObject.States.Climb;

    public override void Enter(object arg = null)
    {
      this.entity.GetController().IsFeatureConsumed = true;
      this._targetNode = (Node) arg;
      // Exact float equality: only a height difference of exactly 3.5, such as node y 4 with unit
      // y 0.5, counts as the tall climb, and every other difference gives the short one.
      this._is3M = this._targetNode.Position.y - this.entity.CachedTransform.position.y == 3.5f;
      this.entity.Animator.Animator.SetBool(UnitAnimator.Parameters.Is3m, this._is3M);
      this.GetClose();
    }

    private void GetClose()
    {
      this.entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, true);
      Vector3 position = this.entity.CachedTransform.position;
      // Keeps x and y and stops 1.1 in front of the target platform's z.
      position.z = this._targetNode.GetPlatform().transform.position.z - 1.1f;
      this.entity.MoveTo(position, Unit.RunSpeed, tweener => this.OnClose());
    }

    private void OnClose()
    {
      this.entity.Animator.Animator.SetBool(UnitAnimator.Parameters.MOVE, false);
      this.entity.Animator.Animator.SetBool(UnitAnimator.Parameters.CLIMB, true);
      // Exit removes this handler, so repeated climbs do not stack subscriptions.
      this.entity.Animator.OnAnimationDoneEvent += this.OnClimbUp2MDone;
      this.entity.StartCoroutine(this.DelayPlaySound(0.25f));
    }

    private IEnumerator DelayPlaySound(float delaySeconds)
    {
      yield return new WaitForSeconds(delaySeconds);
      // Lowers the volume for the grunt and restores it to full after the one-second wait.
      SingletonBehaviour<SoundManager>.Instance.SoundVolume = 0.2f;
      if (this._is3M)
        SingletonBehaviour<SoundManager>.Instance.PlayFX(this._climbup3M, true);
      else
        SingletonBehaviour<SoundManager>.Instance.PlayFX(this._climbup2M, true);
      yield return SingletonBehaviour<Common.Globals>.Instance.OneSecWaiter;
      SingletonBehaviour<SoundManager>.Instance.SoundVolume = 1f;
    }

    public override void Exit() => this.entity.Animator.OnAnimationDoneEvent -= this.OnClimbUp2MDone;

    private void OnClimbUp2MDone() => this.entity.StartCoroutine(this.OnClimbDone());

    private IEnumerator OnClimbDone()
    {
      // Waits one frame before clamping and switching to Idle.
      yield return SingletonBehaviour<Common.Globals>.Instance.NextFrameWaiter;
      this.entity.GetController().ClampOnGround();
      this.entity.Animator.Animator.SetBool(UnitAnimator.Parameters.CLIMB, false);
      this.entity.Fsm.ChangeState(MovingObject.States.Idle, null);
    }

    /// <summary>
    /// Only an idle Brutal unit that has not used its feature this turn, standing on a platform,
    /// can climb. Candidates are checked in the order two-up near, two-up far, three-up near,
    /// three-up far, and the first with a platform and no stair wins. If the near two-up cell lacks
    /// a platform but the far one has it, the far one is chosen.
    /// </summary>
    public static bool TransitionTry(Unit entity)
    {
      if (entity.Type != Unit.UnitType.Brutal || !entity.Animator.IsIdle() || entity.GetController().IsFeatureConsumed)
        return false;
      AI.Grid grid = LevelBuilder.Map.Instance.GetComponent<AI.Grid>();
      Node entityNode = entity.GetController().EntityNode;
      if (!(bool) entityNode || !entityNode.HasPlatform())
        return false;
      Node up2Near = grid.GetNeighborNode(entityNode, new Universal.Math.Vector3i(0, 2, 1));
      Node up2Far = grid.GetNeighborNode(entityNode, new Universal.Math.Vector3i(0, 2, 2));
      Node up3Near = grid.GetNeighborNode(entityNode, new Universal.Math.Vector3i(0, 3, 1));
      Node up3Far = grid.GetNeighborNode(entityNode, new Universal.Math.Vector3i(0, 3, 2));
      Node[] nodeArray = new Node[4]
      {
        up2Near,
        up2Far,
        up3Near,
        up3Far
      };
      Node targetNode = null;
      for (int index = 0; index < nodeArray.Length; ++index)
      {
        targetNode = nodeArray[index];
        if (targetNode == null || !targetNode.HasPlatform() || targetNode.HasStair())
          targetNode = null;
        else
          break;
      }
      // Any block, prop or fence at the chosen node cancels the climb. No other candidate is tried
      // after that.
      if (targetNode == null || (bool) Universal.Patterns.SingletonBehaviour<Game>.Instance.CurrentLevel.Blocks.Contains3D(targetNode.Position) || ((bool) Universal.Patterns.SingletonBehaviour<Game>.Instance.CurrentLevel.Props.Contains3D(targetNode.Position) || (bool) Universal.Patterns.SingletonBehaviour<Game>.Instance.CurrentLevel.Fences.Contains3D(targetNode.Position)))
        return false;
      entity.Fsm.ChangeState(MovingObject.States.Climb, targetNode);
      return true;
    }
  }
}
