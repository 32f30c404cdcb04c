/*
 * Drives a tile-based playable or bot character: it keeps a per-turn move budget, steps toward
 * path targets with position tweens, owns the state machine that runs its actions, and creates
 * units from prefabs in Resources. Awake caches the animator, path finder, network controller and
 * transform, which the other members read. SetTarget stores the next step and MoveToNextTarget
 * tweens to it. Each finished tween calls OnStepped before the caller's callback. Trigger
 * callbacks from physics go out through two events, and DestroyFSM clears their handlers.
 */
using LeopotamGroup.FX;
using System;
using System.Collections;
using AI;
using UnityEngine;

namespace TiledObjects.MovingObjects
{
  public class Unit : MovingObject
  {
    /// <summary>
    /// Used by MoveTo as units per second, so a 7-unit move at this speed lasts 2 seconds.
    /// </summary>
    public const float RunSpeed = 3.5f;
    [HideInInspector]
    public const int OriginalTurnMoves = 3;
    /// <summary>
    /// Starts at OriginalTurnMoves and is set back to it by ResetMoves.
    /// </summary>
    [HideInInspector]
    public int TurnMoves = OriginalTurnMoves;
    /// <summary>
    /// One config is reused for every tween; MoveTo clears its properties and events first, so the
    /// callbacks of an earlier move are not carried into the next one.
    /// </summary>
    protected GoTweenConfig tweenConfig = new GoTweenConfig();
    /// <summary>
    /// unitID indexes this array and is also cast to UnitType, so the entries must stay in the
    /// order Cowboy, Girl, Brutal.
    /// </summary>
    private static string[] UnitsPrefabsPaths = new string[3]{ "Cowboy", "Layla", "Brutal" };
    /// <summary>
    /// botID indexes this array and is cast to UnitType the same way, and the color id is appended
    /// to the name that is loaded.
    /// </summary>
    private static string[] BotUnitsPrefabsPaths = new string[3]{ "AJBot", "LaylaBot", "BrutalBot" };
    public Vector3 HandOffsetLever;
    public float OffsetFromLadder;
    [HideInInspector]
    public PathFinder PathFinder;
    [HideInInspector]
    public int CurrentPointIndex;
    [HideInInspector]
    public int MadeMoves;
    [HideInInspector]
    public int NextPointIndex;
    [HideInInspector]
    public bool Trapped;
    [HideInInspector]
    public UILabel Hud;
    public float Offset;
    [HideInInspector]
    public bool IsWinner;
    /// <summary>
    /// Written only through the write-only ColorID property.
    /// </summary>
    protected int _color;
    public int DifficultyLevel;
    public Transform HudPosition;
    [HideInInspector]
    public Vector3 Target;
    [HideInInspector]
    public Vector3 LastValidTarget;
    private Node _targetNode;
    [HideInInspector]
    public UnitNetworkController NetworkController;
    [HideInInspector]
    public UnitAnimator Animator;

    public event Action<Collider> OnTriggerEntered;

    public event Action<Collider> OnTriggerExited;

    public Unit.UnitType Type { get; set; }

    public Node TargetNode => this._targetNode;

    /// <summary>
    /// The half-unit drop matches the offset applied at spawn, so a path point at y=2 gives a
    /// target at y=1.5. The node is stored before AdjustDirection runs because that method reads
    /// TargetNode.
    /// </summary>
    public void SetTarget(PathFinder.PathPoint targetPoint)
    {
      this.Target = targetPoint.Point + Vector3.down / 2f;
      this._targetNode = targetPoint.Node;
      this.LastValidTarget = this.Target;
      this.Animator.AdjustDirection();
    }

    /// <summary>
    /// Write-only, and it has no getter.
    /// </summary>
    public int ColorID
    {
      set => this._color = value;
    }

    /// <summary>
    /// Delays the effect. After the wait, online play marks all 3 moves as spent, while offline
    /// play clears the counters and restores the budget through ResetMoves.
    /// </summary>
    public void ConsumeMoves(float seconds)
    {
      this.StartCoroutine(this.DelayedConsumeMoves(seconds));
    }

    private IEnumerator DelayedConsumeMoves(float seconds)
    {
      yield return new WaitForSeconds(seconds);
      if (GamePlay.Game.PlayMode != GamePlay.Game.Mode.Offline)
      {
        this.MadeMoves = Unit.OriginalTurnMoves;
        Debug.Log("Reset made moves to 3");
      }
      if (GamePlay.Game.PlayMode == GamePlay.Game.Mode.Offline)
        this.ResetMoves();
    }

    /// <summary>
    /// Empties the shared tween config when the unit is disabled, so it no longer keeps the
    /// completion callbacks.
    /// </summary>
    private void OnDisable()
    {
      this.tweenConfig.clearEvents();
      this.tweenConfig.clearProperties();
    }

    /// <summary>
    /// Adds back the half unit that spawning and SetTarget subtract from the transform's y.
    /// </summary>
    public float VisualYCenter => this.CachedTransform.position.y + 0.5f;

    /// <summary>
    /// The counters are reset even when no UnitController exists yet. Only the controller flags are
    /// skipped in that case.
    /// </summary>
    public void ResetMoves()
    {
      this.CurrentPointIndex = 0;
      this.MadeMoves = 0;
      this.TurnMoves = Unit.OriginalTurnMoves;
      // GetController returns null when the controller is missing or is not a UnitController.
      if (this.GetController() == null)
        return;
      this.GetController().Busy = false;
      this.GetController().IsFeatureConsumed = false;
    }

    /// <summary>
    /// Moves along one axis and keeps the other two coordinates. MoveToY and MoveToZ do the same
    /// for their axes.
    /// </summary>
    public void MoveToX(float x, float speed, Action<AbstractGoTween> OnDone)
    {
      this.MoveTo(new Vector3(x, this.CachedTransform.position.y, this.CachedTransform.position.z), speed, OnDone);
    }

    public void MoveToY(float y, float speed, Action<AbstractGoTween> OnDone)
    {
      this.MoveTo(new Vector3(this.CachedTransform.position.x, y, this.CachedTransform.position.z), speed, OnDone);
    }

    public void MoveToZ(float z, float speed, Action<AbstractGoTween> OnDone)
    {
      this.MoveTo(new Vector3(this.CachedTransform.position.x, this.CachedTransform.position.y, z), speed, OnDone);
    }

    /// <summary>
    /// Duration is distance divided by speed: 2 units at 3.5 take about 0.571 s. Speed must be
    /// positive. The combined delegate runs OnStepped first and then OnDone.
    /// </summary>
    public void MoveTo(Vector3 to, float speed, Action<AbstractGoTween> OnDone)
    {
      this.tweenConfig.clearProperties();
      this.tweenConfig.clearEvents();
      this.tweenConfig.position(to, false);
      float duration = Mathf.Abs(Vector3.Magnitude(to - this.CachedTransform.position)) / speed;
      Action<AbstractGoTween> action = new Action<AbstractGoTween>(this.OnStepped);
      action += OnDone;
      this.tweenConfig.onComplete(action);
      Go.to(this.transform, duration, this.tweenConfig);
    }

    /// <summary>
    /// Runs after every tween started by MoveTo, so the slime check happens once per step.
    /// </summary>
    private void OnStepped(AbstractGoTween tweener)
    {
      this.GetController().CheckForSlime();
    }

    /// <summary>
    /// Returns false and calls OnDone(null) at once when the unit already stands on Target. Unity's
    /// Vector3 == compares with a small tolerance. For a purely vertical step the target gives no
    /// left or right, so facing is taken from the path point after NextPointIndex.
    /// </summary>
    public bool MoveToNextTarget(float speed, Action<AbstractGoTween> OnDone, bool countMoves = true)
    {
      if (this.CachedTransform.position == this.Target)
      {
        OnDone.Invoke(null);
        return false;
      }
      if (countMoves)
        ++this.MadeMoves;
      if (this.Target.x == this.CachedTransform.position.x)
        this.Animator.AdjustDirectionForTargetIndex(this.NextPointIndex + 1);
      this.MoveTo(this.Target, speed, OnDone);
      return true;
    }

    /// <summary>
    /// EnemyUnitController is chosen only in BotFight mode for an object named "EnemyPlayer". Every
    /// other case gets a UnitController.
    /// </summary>
    protected override void CreateController() => this.Controller = GamePlay.Game.PlayMode == GamePlay.Game.Mode.BotFight && this.name == "EnemyPlayer" ? new Controllers.EnemyUnitController(this) : new UnitController(this);

    /// <summary>
    /// Attaches a TransformTracker to the left-hand bone and keeps it on the animator.
    /// </summary>
    protected override void OnInitialized() => this.Animator.LeftHandTracker = this.Animator.LeftHand.gameObject.AddComponent<Common.TransformTracker>();

    /// <summary>
    /// Caches the sibling components that the other members use; CachedTransform must be set before
    /// any move or spawn code reads it.
    /// </summary>
    private void Awake()
    {
      this.Animator = this.GetComponentInChildren<UnitAnimator>();
      this.PathFinder = this.GetComponent<PathFinder>();
      this.NetworkController = this.GetComponent<UnitNetworkController>();
      this.CachedTransform = this.transform;
      this.IsWinner = false;
    }

    public Patterns.FiniteStateMachine<Unit, MovingObject.States> Fsm { get; protected set; }

    /// <summary>
    /// The guard keeps an existing machine, so calling this again does not rebuild it. Every state
    /// is registered before SetupTransitions runs.
    /// </summary>
    protected override void CreateFSM()
    {
      if (this.Fsm != null)
        return;
      UnitIdleState idleState = new UnitIdleState();
      UnitIdleAddState unitIdleAddState = new UnitIdleAddState();
      UnitMoveState moveState = new UnitMoveState();
      UnitClimbUpLadderState climbUpLadderState = new UnitClimbUpLadderState();
      UnitClimbDownLadderState climbDownLadderState = new UnitClimbDownLadderState();
      UnitWinState winState = new UnitWinState();
      UnitClimbUpPlatform climbUpPlatform = new UnitClimbUpPlatform();
      UnitClimbDownPlatform climbDownPlatform = new UnitClimbDownPlatform();
      UnitClimbUpStairs climbUpStairs = new UnitClimbUpStairs();
      UnitClimbDownStairs climbDownStairs = new UnitClimbDownStairs();
      UnitPullLeverState pullLeverState = new UnitPullLeverState();
      UnitJumpUp jumpUp = new UnitJumpUp();
      UnitJumpDownState jumpDownState = new UnitJumpDownState();
      UnitThrowWhip throwWhip = new UnitThrowWhip();
      UnitSearchVase searchVase = new UnitSearchVase();
      UnitPickupTorch pickupTorch = new UnitPickupTorch();
      UnitClimb climb = new UnitClimb();
      UnitJumpSide jumpSide = new UnitJumpSide();
      this.Fsm = new Patterns.FiniteStateMachine<Unit, MovingObject.States>(this);
      this.Fsm.RegisterState(idleState);
      this.Fsm.RegisterState(moveState);
      this.Fsm.RegisterState(climbUpLadderState);
      this.Fsm.RegisterState(climbDownLadderState);
      this.Fsm.RegisterState(winState);
      this.Fsm.RegisterState(climbUpPlatform);
      this.Fsm.RegisterState(climbDownPlatform);
      this.Fsm.RegisterState(climbUpStairs);
      this.Fsm.RegisterState(climbDownStairs);
      this.Fsm.RegisterState(pullLeverState);
      this.Fsm.RegisterState(jumpUp);
      this.Fsm.RegisterState(jumpDownState);
      this.Fsm.RegisterState(throwWhip);
      this.Fsm.RegisterState(searchVase);
      this.Fsm.RegisterState(pickupTorch);
      this.Fsm.RegisterState(climb);
      this.Fsm.RegisterState(jumpSide);
      this.Fsm.RegisterState(unitIdleAddState);
      this.Fsm.SetupTransitions();
    }

    public UnitController GetController() => this.Controller as UnitController;

    /// <summary>
    /// The events are replaced with empty handlers rather than null, which drops every subscriber
    /// left by the states.
    /// </summary>
    protected override void DestroyFSM()
    {
      if (this.Fsm != null)
      {
        this.Fsm.Dispose();
        this.Fsm = null;
      }
      this.OnTriggerEntered = (a => { }
      );
      this.OnTriggerExited = (a => { }
      );
    }

    /// <summary>
    /// Unity physics callback; the handler list is copied to the event's subscribers.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
      if (this.OnTriggerEntered != null)
        this.OnTriggerEntered(other);
    }

    private void OnTriggerExit(Collider other)
    {
      if (this.OnTriggerExited != null)
        this.OnTriggerExited(other);
    }

    private void Explode()
    {
      this.MadeMoves = Unit.OriginalTurnMoves;
      if (GamePlay.Game.PlayMode != GamePlay.Game.Mode.Offline)
        return;
      this.ResetMoves();
    }

    /// <summary>
    /// Returns null and logs when the prefab name is not in Resources. The spawn is half a unit
    /// below the spawn point, and the unit faces mirrored when the spawn point's x scale is
    /// negative.
    /// </summary>
    private static Unit InstantiateUnit(Transform spawnPoint, string name, string prefabName)
    {
      GameObject original = Resources.Load(prefabName) as GameObject;
      if (original == null)
      {
        Debug.LogError("Missing prefab at: " + prefabName);
        return null;
      }
      GameObject gameObject = UnityEngine.Object.Instantiate((UnityEngine.Object) original, spawnPoint.transform.position - Vector3.up / 2f, Quaternion.identity) as GameObject;
      Unit component = gameObject.GetComponent<Unit>();
      component.Animator.IsMirror = spawnPoint.transform.localScale.x < 0.0;
      component.name = name;
      return gameObject.GetComponent<Unit>();
    }

    private static GameObject LoadUnitPrefab(int index) => Resources.Load<GameObject>(Unit.UnitsPrefabsPaths[index]);

    private static GameObject LoadBotPrefab(int index) => Resources.Load<GameObject>(Unit.UnitsPrefabsPaths[index]);

    /// <summary>
    /// unitID picks the prefab and the UnitType, and a colorID of -1 keeps the prefab's own color.
    /// The new unit becomes the PathViewer's active unit.
    /// </summary>
    public static Unit InstantiateOfflineUnit(
      Transform spawnPoint,
      string name,
      int colorID,
      int unitID)
    {
      GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(Unit.LoadUnitPrefab(unitID));
      gameObject.transform.position = spawnPoint.transform.position - Vector3.up / 2f;
      Unit component = gameObject.GetComponent<Unit>();
      component.Animator.IsMirror = spawnPoint.transform.localScale.x < 0.0;
      component.name = name;
      if (colorID != -1)
        component.ColorID = colorID;
      component.Type = (Unit.UnitType) unitID;
      Universal.Patterns.SingletonBehaviour<PathViewer>.Instance.ActiveUnit = component;
      return component;
    }

    /// <summary>
    /// The prefab name is built from the bot base name and the color: botID 2 with colorID 1 loads
    /// "BrutalBot_1".
    /// </summary>
    public static Unit InstantiateBotUnit(
      Transform spawnPoint,
      string name,
      int colorID,
      int difficultyLevel,
      int botID)
    {
      Unit unit = Unit.InstantiateUnit(spawnPoint, name, Unit.BotUnitsPrefabsPaths[botID] + "_" + colorID.ToString());
      unit.ColorID = colorID;
      unit.DifficultyLevel = difficultyLevel;
      unit.Type = (Unit.UnitType) botID;
      Universal.Patterns.SingletonBehaviour<PathViewer>.Instance.ActiveUnit = unit;
      return unit;
    }

    /// <summary>
    /// Always spawns the Cowboy prefab. Only the unit named "LocalPlayer" becomes the PathViewer's
    /// active unit.
    /// </summary>
    public static Unit InstantiateMatchUnit(
      Transform spawnPoint,
      string name,
      int networkObjectId,
      int colorID,
      string matchGroupAddress,
      bool isOwner)
    {
      Unit unit = Unit.InstantiateUnit(spawnPoint, name, "Cowboy");
      unit.ColorID = colorID;
      if (name == "LocalPlayer")
        Universal.Patterns.SingletonBehaviour<PathViewer>.Instance.ActiveUnit = unit;
      UnitNetworkController component = unit.gameObject.GetComponent<UnitNetworkController>();
      // Returns null, and leaves the spawned object in the scene, when the prefab lacks a
      // UnitNetworkController.
      if (component == null)
      {
        Debug.LogError("Missing Network Controller component for :Cowboy");
        return null;
      }
      component.name = name;
      component.NetworkObject.ID = networkObjectId;
      component.NetworkObject.Group = matchGroupAddress;
      component.NetworkObject.IsOwner = isOwner;
      component.transform.localScale = Vector3.one;
      return unit;
    }

    /// <summary>
    /// Draws the current step target as a green wire box in the editor.
    /// </summary>
    protected override void OnDrawGizmosSelected()
    {
      base.OnDrawGizmosSelected();
      Gizmos.color = Color.green;
      Gizmos.DrawWireCube(this.Target, this.Size);
    }

    /// <summary>
    /// Its values come from casting unitID or botID. UnitClimb accepts Brutal only.
    /// </summary>
    public enum UnitType
    {
      Cowboy,
      Girl,
      Brutal,
    }
  }
}
