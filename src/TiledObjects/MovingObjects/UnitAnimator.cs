/*
 * Wraps the child Unity Animator of a unit, using bool parameters to request animations and the
 * layer-0 full-path state hash to ask which clip is playing. Facing is kept in the Animator itself
 * as the Mirror bool, set from the unit's x position relative to its target node or path point.
 * Private relay methods raise the public animation events when they have subscribers, and the
 * unit's states subscribe to those events to learn when a clip reaches a point. Hashes of state
 * paths and parameter names are computed once in two nested structs.
 */
using GamePlay;
using System;
using AI;
using Universal.Patterns;
using UnityEngine;

namespace TiledObjects.MovingObjects
{
  public class UnitAnimator : MonoBehaviour
  {
    /// <summary>
    /// Unit.OnInitialized adds a TransformTracker to this transform and stores it in
    /// LeftHandTracker.
    /// </summary>
    public Transform LeftHand;
    public Transform RightHand;
    [HideInInspector]
    public Common.TransformTracker LeftHandTracker;
    /// <summary>
    /// Found in the children during Awake; every query and setter goes through it.
    /// </summary>
    [HideInInspector]
    public Animator Animator;
    /// <summary>
    /// Read from this same GameObject, so this component must sit beside the Unit.
    /// </summary>
    private Unit _entity;

    public event Action OnAnimationStartEvent;

    public event Action OnAnimationDoneEvent;

    public event Action OnMidDoneEvent;

    public event Action OnPlatformLandedEvent;

    public event Action OnPullStart;

    public event Action OnPullEnd;

    public event Action OnHandOnGroundEvent;

    /// <summary>
    /// Sets or reads the HarryUp parameter, which IsIdle pairs with the idle_add clips.
    /// </summary>
    public void SetIdleAdd(bool value) => this.Animator.SetBool(UnitAnimator.Parameters.HARRY_UP, value);

    public bool IsIdleAdd() => this.Animator.GetBool(UnitAnimator.Parameters.HARRY_UP);

    /// <summary>
    /// The mirrored clip is a separate state, so both hashes have to be checked.
    /// </summary>
    public bool IsRunning()
    {
      int currentAnimationHash = this.CurrentAnimationHash;
      return currentAnimationHash == UnitAnimator.AnimationsHashes.RUN || currentAnimationHash == UnitAnimator.AnimationsHashes.RUN_MIRROR;
    }

    /// <summary>
    /// Returns false when no Animator was found. Otherwise it accepts the plain and idle_add idle
    /// clips in both facings.
    /// </summary>
    public bool IsIdle() => this.Animator != null && (this.CurrentAnimationHash == UnitAnimator.AnimationsHashes.IDLE || this.CurrentAnimationHash == UnitAnimator.AnimationsHashes.IDLE_MIRROR || this.CurrentAnimationHash == UnitAnimator.AnimationsHashes.HARRY || this.CurrentAnimationHash == UnitAnimator.AnimationsHashes.HARRY_MIRROR);

    /// <summary>
    /// Mixes a state check with the LadderIdle parameter, which is read as a bool and not as a
    /// playing state.
    /// </summary>
    public bool IsIdleGeneric() => this.IsIdle() || this.IsLadderIdle();

    public bool IsClimbingUpLadder() => this.CurrentAnimationHash == UnitAnimator.AnimationsHashes.LADDER_UP;

    public bool IsSteppingDown() => this.CurrentAnimationHash == UnitAnimator.AnimationsHashes.STAIRS_DOWN || this.CurrentAnimationHash == UnitAnimator.AnimationsHashes.STAIRS_DOWN_MIRROR;

    /// <summary>
    /// Layer 0 only; the hash matches strings of the form "Base.&lt;state
    /// machine&gt;.&lt;state&gt;".
    /// </summary>
    private int CurrentAnimationHash => this.Animator.GetCurrentAnimatorStateInfo(0).fullPathHash;

    public void PullLever() => this.Animator.SetBool(UnitAnimator.Parameters.PULL_LEVER, true);

    public void SearchVase() => this.Animator.SetBool(UnitAnimator.Parameters.SEARCH_VASE, true);

    public void FinishRun() => this.Animator.SetBool(UnitAnimator.Parameters.MOVE, false);

    public void ClimbUpLadder() => this.Animator.SetBool(UnitAnimator.Parameters.LADDER_UP, true);

    public void HoldLadder() => this.Animator.SetBool(UnitAnimator.Parameters.HOLD_LADDER, true);

    public void UnHoldLadder() => this.Animator.SetBool(UnitAnimator.Parameters.HOLD_LADDER, false);

    /// <summary>
    /// Clears the climb request and asks for the end-of-ladder clip in one call.
    /// </summary>
    public void FinishClimbUpLadder()
    {
      this.Animator.SetBool(UnitAnimator.Parameters.LADDER_UP, false);
      this.Animator.SetBool(UnitAnimator.Parameters.LADDER_END_UP, true);
    }

    public void ClimbUpPlatform() => this.Animator.SetBool(UnitAnimator.Parameters.PLATFORM_UP, true);

    public void ClimbDownLadder() => this.Animator.SetBool(UnitAnimator.Parameters.LADDER_DOWN, true);

    public void ClimbDownPlatform() => this.Animator.SetBool(UnitAnimator.Parameters.PLATFORM_DOWN, true);

    public void FinishClimbUpPlatform() => this.Animator.SetBool(UnitAnimator.Parameters.PLATFORM_UP, false);

    public void FinishClimbDownPlatform() => this.Animator.SetBool(UnitAnimator.Parameters.PLATFORM_DOWN, false);

    public void StartClimbDownLadder() => this.Animator.SetBool(UnitAnimator.Parameters.LADDER_START_DOWN, true);

    /// <summary>
    /// Leaves facing unchanged in three cases: the path is null, NextPointIndex is past its end, or
    /// the target node is missing or within 0.001 of the unit's x. Otherwise the unit faces
    /// mirrored when it stands right of the node: at x=5 with the node at x=3, IsMirror becomes
    /// true.
    /// </summary>
    public void AdjustDirection()
    {
      if (this._entity.PathFinder.Path == null)
      {
        Debug.LogWarning("path is null......");
      }
      else
      {
        if (this._entity.NextPointIndex >= this._entity.PathFinder.Path.Length)
        {
          Debug.LogWarning("nextpoint index is out of path already......");
        }
        else
        {
          if (!(bool) this._entity.TargetNode || Mathf.Abs(this._entity.CachedTransform.position.x - this._entity.TargetNode.Position.x) <= 0.001f)
            return;
          this.IsMirror = this._entity.CachedTransform.position.x > this._entity.TargetNode.Position.x;
        }
      }
    }

    /// <summary>
    /// Ignores an empty path or an out-of-range index. It compares against that path point's node
    /// with no tolerance, so equal x counts as not mirrored.
    /// </summary>
    public void AdjustDirectionForTargetIndex(int targetIndex)
    {
      if (this._entity.PathFinder.IsEmpty || targetIndex >= this._entity.PathFinder.Path.Length)
        return;
      this.IsMirror = this._entity.CachedTransform.position.x > this._entity.PathFinder.Path[targetIndex].Node.Position.x;
    }

    /// <summary>
    /// Kept in the Animator, so changing it switches to the Mirror variants of the clips.
    /// </summary>
    public bool IsMirror
    {
      get => this.Animator.GetBool(UnitAnimator.Parameters.MIRROR);
      set => this.Animator.SetBool(UnitAnimator.Parameters.MIRROR, value);
    }

    /// <summary>
    /// Keeps running while the next index is below the last one. With a path of length 5,
    /// CurrentPointIndex 0 to 2 sets Move to true, and 3 or more clears it.
    /// </summary>
    private void PrepareNextState()
    {
      if (this._entity.CurrentPointIndex + 1 < this._entity.PathFinder.Path.Length - 1)
        this.Animator.SetBool(UnitAnimator.Parameters.MOVE, true);
      else
        this.Animator.SetBool(UnitAnimator.Parameters.MOVE, false);
    }

    public void FinishClimbDownLadder() => this.Animator.SetBool(UnitAnimator.Parameters.LADDER_DOWN, false);

    public void Win() => this.Animator.SetBool(UnitAnimator.Parameters.WIN, true);

    public void Lose() => this.Animator.SetBool(UnitAnimator.Parameters.LOSE, true);

    /// <summary>
    /// Both read the requested parameter, not the playing clip.
    /// </summary>
    public bool IsLose() => this.Animator.GetBool(UnitAnimator.Parameters.LOSE);

    public bool IsWin() => this.Animator.GetBool(UnitAnimator.Parameters.WIN);

    public void JumpUp() => this.Animator.SetBool(UnitAnimator.Parameters.JUMP_UP, true);

    public void JumpDown() => this.Animator.SetBool(UnitAnimator.Parameters.JUMP_DOWN, true);

    public bool IsLadderIdle() => this.Animator.GetBool(UnitAnimator.Parameters.LADDER_IDLE);

    public void ThrowWhip() => this.Animator.SetBool(UnitAnimator.Parameters.WHIP, true);

    public void PickUpTorch() => this.Animator.SetBool(UnitAnimator.Parameters.TORCH, true);

    /// <summary>
    /// Clears the same Torch bool that PickUpTorch sets.
    /// </summary>
    public void ThrowTorchAway() => this.Animator.SetBool(UnitAnimator.Parameters.TORCH, false);

    /// <summary>
    /// Unit.Awake also looks this component up, and each side caches the other's references.
    /// </summary>
    private void Awake()
    {
      this.Animator = this.GetComponentInChildren<Animator>();
      this._entity = this.transform.GetComponent<Unit>();
    }

    /// <summary>
    /// The null check keeps a call with no subscribers from throwing. The relays below follow the
    /// same pattern.
    /// </summary>
    private void PullStart()
    {
      if (this.OnPullStart == null)
        return;
      this.OnPullStart();
    }

    private void PullEnd()
    {
      if (this.OnPullEnd == null)
        return;
      this.OnPullEnd();
    }

    private void OnAnimationDone()
    {
      if (this.OnAnimationDoneEvent == null)
        return;
      this.OnAnimationDoneEvent();
    }

    private void OnAnimationStart()
    {
      if (this.OnAnimationStartEvent == null)
        return;
      this.OnAnimationStartEvent();
    }

    private void OnHandOnGround()
    {
      if (this.OnHandOnGroundEvent == null)
        return;
      this.OnHandOnGroundEvent();
    }

    private void OnMid()
    {
      if (this.OnMidDoneEvent == null)
        return;
      this.OnMidDoneEvent();
    }

    private void OnPlatformLanded()
    {
      if (this.OnPlatformLandedEvent == null)
        return;
      this.OnPlatformLandedEvent();
    }

    /// <summary>
    /// Full-path hashes compared against CurrentAnimationHash. If a state or state machine in the
    /// controller is renamed, the check stops matching and logs nothing.
    /// </summary>
    public struct AnimationsHashes
    {
      public static readonly int LADDER_UP = Animator.StringToHash("Base.Ladder Up.cowboy@ladder_up");
      public static readonly int LADDER_DOWN = Animator.StringToHash("Base.Ladder Down.cowboy@ladder_down");
      public static readonly int LADDER_IDLE = Animator.StringToHash("Base.Ladder Down.ladder_idle");
      public static readonly int LADDER_START_DOWN = Animator.StringToHash("Base.Ladder Down.ladder_start_down");
      public static readonly int LADDER_START_DOWN_MIRROR = Animator.StringToHash("Base.Ladder Down.ladder_start_downMirror");
      public static readonly int LADDER_END_UP = Animator.StringToHash("Base.Ladder Up.cowboy@ladder_end_up");
      public static readonly int STAIRS_DOWN = Animator.StringToHash("Base.Stairs Down.stairs_down");
      public static readonly int STAIRS_DOWN_MIRROR = Animator.StringToHash("Base.Stairs Down.stairs_downMirror");
      public static readonly int STAIRS_DOWN_END = Animator.StringToHash("Base.Stairs Down.stairs_down_end");
      public static readonly int STAIRS_DOWN_MIRROR_END = Animator.StringToHash("Base.Stairs Down.stairs_down_endMirror");
      public static readonly int STAIRS_UP_2M = Animator.StringToHash("Base.Stairs Up.stairs_up_full_2m");
      public static readonly int STAIRS_UP_2M_MIRROR = Animator.StringToHash("Base.Stairs Up.stairs_up_full_2mMirror");
      public static readonly int STAIRS_UP_1M = Animator.StringToHash("Base.Stairs Up.stairs_up_full_1m");
      public static readonly int STAIRS_UP_1M_MIRROR = Animator.StringToHash("Base.Stairs Up.stairs_up_full_1mMirror");
      public static readonly int RUN = Animator.StringToHash("Base.Run.cowboy@run");
      public static readonly int RUN_MIRROR = Animator.StringToHash("Base.Run.cowboy@runMirror");
      public static readonly int IDLE = Animator.StringToHash("Base.Idle.cowboy@idle");
      public static readonly int IDLE_MIRROR = Animator.StringToHash("Base.Idle.cowboy@idleMirror");
      public static readonly int HARRY = Animator.StringToHash("Base.Idle.cowboy@idle_add");
      public static readonly int HARRY_MIRROR = Animator.StringToHash("Base.Idle.cowboy@idle_addMirror");
      public static readonly int WIN = Animator.StringToHash("Base.cowboy@win");
      public static readonly int CLIMB_UP_PLATFORM = Animator.StringToHash("Base.Climb Up Platform.climbUpPlatform");
      public static readonly int CLIMB_DOWN_PLATFORM = Animator.StringToHash("Base.Climb Up Platform.climbDownPlatform");
      public static readonly int JUMP_START = Animator.StringToHash("Base.jump_start");
    }

    /// <summary>
    /// Hashes of parameter names, which must match the controller's names exactly, including the
    /// case of "Platformup".
    /// </summary>
    public struct Parameters
    {
      public static readonly int HARRY_UP = Animator.StringToHash("HarryUp");
      public static readonly int MOVE = Animator.StringToHash("Move");
      public static readonly int MIRROR = Animator.StringToHash("Mirror");
      public static readonly int STAIRS_UP_START = Animator.StringToHash("StairsUpStart");
      public static readonly int STAIRS_DOWN_START = Animator.StringToHash("StairsDownStart");
      public static readonly int Is2m = Animator.StringToHash("Is2m");
      public static readonly int Is3m = Animator.StringToHash("Is3m");
      public static readonly int HOLD_LADDER = Animator.StringToHash("HoldLadder");
      public static readonly int LADDER_UP = Animator.StringToHash("LadderUp");
      public static readonly int LADDER_DOWN = Animator.StringToHash("LadderDown");
      public static readonly int LADDER_START_DOWN = Animator.StringToHash("LadderStartDown");
      public static readonly int LADDER_END_DOWN = Animator.StringToHash("LadderEndDown");
      public static readonly int LADDER_END_UP = Animator.StringToHash("LadderEndUp");
      public static readonly int WIN = Animator.StringToHash("Win");
      public static readonly int LOSE = Animator.StringToHash("Lose");
      public static readonly int LADDER_IDLE = Animator.StringToHash("LadderIdle");
      public static readonly int PLATFORM_UP = Animator.StringToHash("Platformup");
      public static readonly int PLATFORM_DOWN = Animator.StringToHash("PlatformDown");
      public static readonly int PULL_LEVER = Animator.StringToHash("PullLever");
      public static readonly int JUMP_UP = Animator.StringToHash("Jump");
      public static readonly int JUMP_DOWN = Animator.StringToHash("JumpDown");
      public static readonly int SEARCH_VASE = Animator.StringToHash("SearchVase");
      public static readonly int WHIP = Animator.StringToHash("Whip");
      public static readonly int TORCH = Animator.StringToHash("Torch");
      public static readonly int CLIMB = Animator.StringToHash("ClimbUp");
      public static readonly int JUMP_SIDE = Animator.StringToHash("JumpSide");
      public static readonly int PING = Animator.StringToHash("Ping");
    }
  }
}
