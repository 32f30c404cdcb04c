/*
 * Drives a battle unit from player taps. A tap becomes a ray cast: a hit on a powerup placeholder
 * consumes that powerup, and any other hit is turned into a walkable end point for the path
 * finder, whose route the unit's state machine then follows step by step. The Busy flag is set
 * when a tap is handled and cleared on each early exit or in OnMovesMade, which stops actions from
 * overlapping. Moves are counted in the unit's MadeMoves against TurnMoves. In online play most
 * local actions are mirrored on the remote machine with an RPC through the unit's network object,
 * carrying JSON-serialized positions.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Collections;
using System.Collections.Generic;
using AI;
using GamePlay;
using UI.BattleScene;
using Common;
using Data;
using Universal.Core;
using Universal.Patterns;
using LeopotamGroup.Network;
using LeopotamGroup.Serialization;
using LeopotamGroup.FX;
using BattleScene;
using Universal.Analytics;
using Player;
using Universal.Common;
using UI.Battle;

namespace TiledObjects.MovingObjects
{
	public class UnitController : MovingObjectController
	{
        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check; OnMovesMade
        /// raises it after clearing the path and resetting Busy.
        /// </summary>
        public event System.Action OnMovesMadeAction = () => { };
		/// <summary>
		/// Notifies remote machines that a movement is going to start using path find in <TimeToFinish> seconds from server time.
		/// </summary>
		public event System.Action<float> OnMovementStarted = (float a) => { };

        /// <summary>
        /// Set with `as` from the constructor argument, so a MovingObject that is not a Unit leaves
        /// it null and the constructor's next member access throws.
        /// </summary>
        protected Unit _unit;
        /// <summary>
        /// The last non-trigger hit from CheckForTaps; TryJumpDown and InvokeRemoteToFindPath read
        /// it, so they assume CheckForTaps has just filled it.
        /// </summary>
        private RaycastHit _cachedHit;

        /// <summary>
        /// Found with FindObjectOfType when the controller is built; it supplies the HUDs, the
        /// cameras, the powerup containers and the placeholder container used below.
        /// </summary>
        public MatchController MatchController;
        /// <summary>
        /// While true, both tap handlers ignore taps.
        /// </summary>
        public bool LockPathFinding;
        /// <summary>
        /// While true, ThrowWhip does nothing; nothing in this class sets it.
        /// </summary>
        public bool IsFeatureConsumed;

        /// <summary>
        /// The grid node under the unit, refreshed only by CalculateEntityNode; it can be null,
        /// which AlignToNode handles by snapping back to the last valid target.
        /// </summary>
        private Node _entityNode;
        public Node EntityNode
        {
            get { return _entityNode; }
        }

        /// <summary>
        /// Guards against overlapping actions: CheckForTaps, ThrowWhip and OnTriggerEnter set it,
        /// and a successful walk keeps it set until OnMovesMade clears it.
        /// </summary>
        public bool Busy;
        /// <summary>
        /// Every hit on the Triggers layer along the latest tap ray; the slime check reads only the
        /// first entry, and the TNT and matches checks search it by name.
        /// </summary>
        public RaycastHit[] TriggerHitsInfo;
        /// <summary>
        /// True when the latest tap ray hit at least one trigger; filled in by
        /// CheckForTappedTriggers.
        /// </summary>
        private bool _isTriggerHit;

        /// <summary>
        /// Found once in the constructor; used to reset the camera offset and to lock panning after
        /// TNT or matches.
        /// </summary>
        private CameraFollow _cameraBehaviour;

        public UnitController(MovingObject unit)
            : base(unit)
        {
            _unit = unit as Unit;

            // Tap listeners are added only at runtime, only for the unit named LocalPlayer and
            // only outside the scene named Tutorial, so other units never react to taps.
            if (Application.isPlaying)
                if (IsLocalPlayer())
                {
                    if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Tutorial")
                        AddListenerFunctions();
                }

            // Every controller starts its unit in Idle with no state argument.
            _unit.Fsm.ChangeState(MovingObject.States.Idle, null);

            // Artefact pickups arrive through this callback; RemoveListenerFunctions unsubscribes
            // it.
            _unit.OnTriggerEntered += OnTriggerEnter;

            MatchController = UnityEngine.Object.FindObjectOfType<BattleScene.MatchController>();
            _cameraBehaviour = UnityEngine.Object.FindObjectOfType<GamePlay.CameraFollow>();
            // Each construction sets the music volume to half, whichever unit is being built.
            SoundManager.Instance.MusicVolume = 0.5f;
            // The local unit gets the player HUD labelled with the display name, and any other
            // unit gets the enemy HUD labelled with the opponent name.
            _unit.Hud = IsLocalPlayer() ? MatchController.UIController.PlayerHud : MatchController.UIController.EnemyHud;
            _unit.Hud.text = IsLocalPlayer() ? Credentials.Instance.DisplayName : GamePlay.Match.Instance.OpponentName;
        }

        /// <summary>
        /// Looks up the node at the unit's current position; callers run it before reading
        /// EntityNode so the value is fresh.
        /// </summary>
        public void CalculateEntityNode()
        {
            _entityNode = _unit.PathFinder.Grid.GetNodeAtWorldPosition(_unit.CachedTransform.position);
        }

        /// <summary>
        /// Aligned when the ladder's yaw matches the unit's yaw minus 90 degrees to within 1
        /// degree; e.g. ladder 90 and unit 180.5 gives |90 - 90.5| = 0.5, so true.
        /// </summary>
        public bool AlignedWithLadder(TiledObject ladder)
        {
            float diff = ladder.transform.localEulerAngles.y - (_unit.transform.localEulerAngles.y - 90.0f);
            diff = Mathf.Abs(diff);
            return diff <= 1.0f;
        }

        /// <summary>
        /// True when any path point has a node that carries a ladder; a null path gives false, and
        /// points with no node (as built by TryJumpDown) are skipped.
        /// </summary>
        public bool IsLadderStepAvailableInPath()
        {
            bool available = false;
            if (_unit.PathFinder.Path == null)
                return false;
            for (int i = 0; i < _unit.PathFinder.Path.Length; i++)
            {
                if (_unit.PathFinder.Path[i].Node != null && _unit.PathFinder.Path[i].Node.HasLadder())
                {
                    available = true;
                    break;
                }
            }
            return available;
        }

        /// <summary>
        /// Returns -1 when the path has no ladder. When the current node has a ladder bottom, the
        /// current index is returned if the unit is aligned with it, if the next node has a ladder
        /// top, if the next node has no ladder, or if the next node's ladder has the same yaw.
        /// Otherwise it scans forward for the first node with a ladder bottom and returns that
        /// index, or -1 with a warning.
        /// </summary>
        public int FetchLadderBottomIndex()
        {
            if (!IsLadderStepAvailableInPath())
                return -1;
            TiledObject ladderBottom = _unit.PathFinder.Path[_unit.CurrentPointIndex].Node.GetLadderBottom();
            if (ladderBottom != null)
            {
                //If the middle node has a ladder and we're aligned with it means we're probably surfing on top of a ladder
                if (AlignedWithLadder(ladderBottom))
                    return _unit.CurrentPointIndex;
                // Reads the point after the current one, so this branch relies on the current
                // point not being the last.
                if (_unit.PathFinder.Path[_unit.CurrentPointIndex + 1].Node.HasLadderTop())
                    return _unit.CurrentPointIndex;//The ladder lays over a platform, return bottom
                if (_unit.PathFinder.Path[_unit.CurrentPointIndex + 1].Node.HasLadder())
                {
                    // Compares the yaw of the first tiled object on each node with exact float
                    // equality.
                    if (_unit.PathFinder.Path[_unit.CurrentPointIndex].Node.TiledObjects[0].transform.localEulerAngles.y ==
                        _unit.PathFinder.Path[_unit.CurrentPointIndex + 1].Node.TiledObjects[0].transform.localEulerAngles.y)
                        return _unit.CurrentPointIndex;
                }
                else
                {
                    return _unit.CurrentPointIndex;
                }
            }
            // The forward scan starts after the current point; ladderTop holds the result of
            // GetLadderBottom here.
            int index = _unit.CurrentPointIndex + 1;
            TiledObject ladderTop = null;
            for (; index < _unit.PathFinder.Path.Length; index++)
            {
                ladderTop = _unit.PathFinder.Path[index].Node.GetLadderBottom();
                if (ladderTop != null)
                    break;
            }
            if (ladderTop != null)
            {
                return index;
            }
            Debug.LogWarning("Did you forgot to assign top ladder tag to ladder top ? " + _unit.PathFinder.Path[_unit.CurrentPointIndex].Node.Position);
            return -1;
        }

        /// <summary>
        /// Returns the current index when its node has a ladder top, otherwise the first later
        /// index whose node has one, and -1 when the path has no ladder or no ladder top follows.
        /// </summary>
        public int FetchLadderTopIndex()
        {
            if (!IsLadderStepAvailableInPath())
                return -1;

            if (_unit.PathFinder.Path[_unit.CurrentPointIndex].Node.HasLadderTop())
                return _unit.CurrentPointIndex;
            int index = _unit.CurrentPointIndex + 1;
            TiledObject ladderTop = null;
            for (; index < _unit.PathFinder.Path.Length; index++)
            {
                ladderTop = _unit.PathFinder.Path[index].Node.GetLadderTop();
                if (ladderTop != null)
                    break;
            }
            // Reaching here with index equal to the path length means the scan found no ladder
            // top.
            if (index >= _unit.PathFinder.Path.Length)
                return -1;
            if (ladderTop != null)
            {
                return index;
            }
            Debug.LogWarning("Did you forgot to assign top ladder tag to ladder top ?");
            return -1;
        }

        /// <summary>
        /// Compares the collider's name with the artefact names; a match disables the collider so
        /// it cannot fire again, marks the unit as winner, blocks further actions and starts the
        /// win sequence on the unit.
        /// </summary>
        void OnTriggerEnter(Collider collider)
        {
            if (System.Array.Exists<Item>(ItemsCollection.Artefacts, i => i.Name == collider.name))
            {
                collider.enabled = false;
                _unit.IsWinner = true;
                _unit.GetController().Busy = true;
                _unit.PathFinder.ClearPath();
                _unit.StartCoroutine(Win(collider));
            }
        }

        /// <summary>
        /// Acts only when the artefact is not used up yet: it uses it, ends the match as WIN if it
        /// is the local player's turn and LOSE otherwise, logs an analytics event, and only then
        /// switches to the Win state.
        /// </summary>
        private IEnumerator Win(Collider collider)
        {
            var artefact = collider.GetComponent<TiledObjects.Props.Artefact>();
            if (!artefact.UsedUp)
            {
                artefact.Use();
                if (Match.Instance.LocalPlayerTurn)
                    Match.Instance.EndMatch(Match.MatchStatusEnum.WIN, artefact);
                else
                    Match.Instance.EndMatch(Match.MatchStatusEnum.LOSE, null);
                GoogleAnalyticsV4Extensions.LogEvent("Match", "Artefact Reached", "N/A");
                // Waits one frame at a time until the animator is idle, so the Win state does not
                // cut a running animation short.
                while (!_unit.Animator.IsIdle())
                    yield return Globals.Instance.NextFrameWaiter;

                _unit.Fsm.ChangeState(MovingObject.States.Win, null);
            }
        }

        /// <summary>
        /// The local unit is recognised purely by its GameObject name.
        /// </summary>
        public bool IsLocalPlayer()
        {
            return _unit.name == "LocalPlayer";
        }

        /// <summary>
        /// Needs three things: moves left, a non-empty path and a current point before the last
        /// one. E.g. TurnMoves 4, MadeMoves 3, path length 5, current index 3 passes, and the
        /// result then depends on Match time, or is true when no Match exists.
        /// </summary>
        public bool CanMove()
        {
            if (_unit.MadeMoves < _unit.TurnMoves && !_unit.PathFinder.IsEmpty && _unit.CurrentPointIndex < _unit.PathFinder.Path.Length - 1)
                return Match.IsInstanceCreated() ? Match.Instance.IsHaveTime() : true;
            return false;
        }

        /// <summary>
        /// True when the next step spans more than one unit in x or y, when only one move is left,
        /// when the moves made equal the last path index, or when the path has a single point. E.g.
        /// TurnMoves 4 and MadeMoves 3 gives true.
        /// </summary>
        public bool IsLastMove()
        {
            if (_unit.PathFinder.IsEmpty)
                return false;

            // Both the next point and the one after it must lie inside the path before their node
            // positions are compared.
            if (_unit.NextPointIndex < _unit.PathFinder.Path.Length && _unit.NextPointIndex + 1 < _unit.PathFinder.Path.Length)
            {
                if ((Mathf.Abs(_unit.PathFinder.Path[_unit.NextPointIndex].Node.Position.x - _unit.PathFinder.Path[_unit.NextPointIndex + 1].Node.Position.x) > 1.0f)
                    || (Mathf.Abs(_unit.PathFinder.Path[_unit.NextPointIndex].Node.Position.y - _unit.PathFinder.Path[_unit.NextPointIndex + 1].Node.Position.y) > 1.0f))
                    return true;
            }
            return _unit.MadeMoves == _unit.TurnMoves - 1 ||
                (_unit.MadeMoves < _unit.TurnMoves && _unit.MadeMoves == _unit.PathFinder.Path.Length - 1) ||
                _unit.PathFinder.Path.Length == 1;
        }

        /// <summary>
        /// Ticks the state machine each frame, then pins the HUD label over HudPosition by
        /// projecting from the world camera into the UI camera.
        /// </summary>
        public override void Update()
        {
            _unit.Fsm.Update();

            if (_unit.Hud != null)
            {
                NGUIMath.OverlayPosition(_unit.Hud.cachedTransform, _unit.HudPosition.position, 
                    MatchController.UIController.WorldCamera, MatchController.UIController.UiCamera.GetComponent<Camera>());
            }
        }

        /// <summary>
        /// Only detaches listeners; the unit and its state are left as they are.
        /// </summary>
        public override void Dispose()
        {
            RemoveListenerFunctions();
        }

        #region Tap
        /// <summary>
        /// The handler is chosen by the play mode at subscribe time, so RemoveListenerFunctions
        /// must see the same mode to remove the same handler.
        /// </summary>
        private void AddListenerFunctions()
        {
            if (Game.PlayMode == Game.Mode.Offline)
                CenterEvents.Current.OnTap += OnTapOffline;
            else
                CenterEvents.Current.OnTap += OnTap;
        }

        /// <summary>
        /// Online taps also need the Match singleton to exist and the turn to belong to the local
        /// player.
        /// </summary>
        private void OnTap()
        {
            if (!LockPathFinding && !Busy && _unit.Animator.IsIdleGeneric())
                if (SingletonBehaviour<GamePlay.Match>.IsInstanceCreated() && GamePlay.Match.Instance.LocalPlayerTurn)
                    CheckForTaps();
        }

        /// <summary>
        /// Offline taps skip the turn check and only need the unit free and generically idle.
        /// </summary>
        private void OnTapOffline()
        {
            if (!LockPathFinding && !Busy && _unit.Animator.IsIdleGeneric())
                CheckForTaps();
        }
        #endregion Tap

        /// <summary>
        /// Moves the current index up to the previous next index; if that is not the last point, it
        /// picks the following target and returns true, otherwise it returns false with the current
        /// index left on the last point.
        /// </summary>
        private bool CalculateNextTarget()
        {
            _unit.CurrentPointIndex = _unit.NextPointIndex;

            if (_unit.CurrentPointIndex < _unit.PathFinder.Path.Length - 1)
            {
                _unit.NextPointIndex = CalculateNextTargetIndex(_unit.CurrentPointIndex + 1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the next, Returns true if found
        /// </summary>
        /// <returns></returns>
        public bool SetNextTarget()
        {
            // A null path or the end of the path gives false and leaves the unit's target
            // unchanged.
            if (_unit.PathFinder.Path != null && CalculateNextTarget())
            {
                _unit.SetTarget(_unit.PathFinder.Path[_unit.NextPointIndex]);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts from point 0 and lets CalculateNextTargetIndex skip points the unit already
        /// stands on; it indexes the path directly, so the path must not be empty.
        /// </summary>
        public void CalculateFirstTarget()
        {
            _unit.CurrentPointIndex = 0;
            _unit.NextPointIndex = CalculateNextTargetIndex(_unit.CurrentPointIndex);

            _unit.SetTarget(_unit.PathFinder.Path[_unit.NextPointIndex]);
        }

        /// <summary>
        /// Path points sit 0.5 above the unit's feet, so each point is lowered before it is
        /// compared with the unit's position. E.g. unit at (3,1,0) and Path[0].Point (3,1.5,0)
        /// compare equal, so index 1 is chosen. The scan stops at the last point even if the unit
        /// stands on it.
        /// </summary>
        private int CalculateNextTargetIndex(int startIndex)
        {
            Vector3 targetPosition = _unit.PathFinder.Path[startIndex].Point;
            targetPosition.y -= 0.5f;
            while (_unit.transform.position == targetPosition && startIndex < _unit.PathFinder.Path.Length - 1)
            {
                startIndex += 1;

                targetPosition = _unit.PathFinder.Path[startIndex].Point;
                targetPosition.y -= 0.5f;
            }
            return startIndex;
        }

        /// <summary>
        /// An empty path returns the current state unchanged. Otherwise it hides the powerup bar,
        /// resets the camera offset, hides the skip button outside Tutorial, sets the first target
        /// and returns the state's ExitCheck result, which TryFollowPath counts as movement unless
        /// it is Idle.
        /// </summary>
        public MovingObject.States FollowPath()
        {
            if (_unit.PathFinder.IsEmpty)
                return _unit.Fsm.CurrentState.StateID;
            PowerUpsBar.Instance().Hide();
            _cameraBehaviour.ResetOffset(0);
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "Tutorial")
                MatchController.UIController.SetSkipButtonVisible(false);

            CalculateFirstTarget();
            return _unit.Fsm.CurrentState.ExitCheck();
        }

        /// <summary>
        /// Looks only at the first hit under the mask and returns its T component when the hit's
        /// name equals triggerName exactly; otherwise it returns default, which is null for
        /// components.
        /// </summary>
        public T GetHitGoOfName<T>(string triggerName, int mask, ref Ray ray, float distance) where T : Component
        {
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, distance, mask))
            {
                if (hit.transform.name == triggerName)
                    return hit.transform.GetComponent<T>();
            }
            return default(T);
        }

        /// <summary>
        /// Same as the single-name overload, but the hit's name may match any entry of the array.
        /// </summary>
        public T GetHitGoOfName<T>(string[] triggerName, int mask, ref Ray ray, float distance) where T : Component
        {
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, distance, mask))
            {
                if (System.Array.IndexOf<string>(triggerName, hit.transform.name) >= 0)
                    return hit.transform.GetComponent<T>();
            }
            return default(T);
        }

        public bool IsTriggerHit
        {
            get { return _isTriggerHit; }
        }

        /// <summary>
        /// Collects every trigger hit within 100 units and records whether there was at least one;
        /// CheckSlimeTap, CheckTntTap and CheckMatchesTap read the result.
        /// </summary>
        void CheckForTappedTriggers(Ray ray)
        {
            int triggersMask = LayerExtensions.GetMaskForOnly("Triggers");
            TriggerHitsInfo = Physics.RaycastAll(ray, 100, triggersMask);

            _isTriggerHit = TriggerHitsInfo.Length > 0;
        }

        #region Powerups Usage
        /// <summary>
        /// Checks the Slime components under the PowerUps container and reacts to the first one
        /// closer than 1.2 units: it sets the moves made to 4, forces Idle, uses up one trap and
        /// plays the glue sound. It returns false when there is none or none is close.
        /// </summary>
        internal bool CheckForSlime()
        {
            var slimeCollection = MatchController.PowerUps.GetComponentsInChildren<Slime>();
            if (slimeCollection.Length == 0)
                return false;
            foreach (var slime in slimeCollection)
            {
                if (Mathf.Abs(Vector3.Distance(_unit.transform.position, slime.transform.position)) < 1.2f)
                {
                    // Sets MadeMoves to 4, which stops CanMove and new taps whenever TurnMoves is
                    // 4 or less.
                    _unit.MadeMoves = 4;
                    if (_unit.Fsm.CurrentState.StateID == MovingObject.States.ClimbUpLadder)
                        _unit.Animator.Animator.SetBool(UnitAnimator.Parameters.LADDER_IDLE, true);
                    _unit.Fsm.ChangeState(MovingObject.States.Idle, null);
                    // The slime fades out only when its trap count reaches exactly zero.
                    slime.AvailableTraps--;
                    if (slime.AvailableTraps == 0)
                        slime.GetComponent<Common.FadeOutToKill>().enabled = true;
                    SoundManager.Instance.PlayFX("Sfx/glue", true);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Needs the feature unused, the unit not busy and the animator idle; the whip target comes
        /// from the EntityNode last computed, not a fresh lookup.
        /// </summary>
        public void ThrowWhip()
        {
            if (!IsFeatureConsumed && !Busy && _unit.Animator.IsIdle())
            {
                var targetNode = Whip.CanBeThrownFrom(_unit.transform.position, _unit.GetController().EntityNode);
                if (targetNode != null)
                    ActualConsumeWhip(targetNode);
            }
        }

        /// <summary>
        /// Sets Busy and clears the path before entering the ThrowWhip state, so a pending walk
        /// cannot resume; then it mirrors the throw and hides the bar.
        /// </summary>
        void ActualConsumeWhip(Node targetNode)
        {
            Busy = true;
            _unit.PathFinder.ClearPath();
            _unit.Fsm.ChangeState(MovingObject.States.ThrowWhip, targetNode);
            InvokeRemoteToThrowWhip();
            PowerUpsBar.Instance().Hide();
        }

        /// <summary>
        /// Needed for single player ramming
        /// </summary>
        public bool IsOnFlyingPlatform
        {
            // True when the unit's parent is anything other than the Match transform, false when
            // there is no unit; it needs a Match instance to exist.
            get { return _unit != null ? _unit.transform.parent != Match.Instance.transform : false; }
        }

        /// <summary>
        /// Returns true if the local player or opponent are flying alone without a platform
        /// </summary>
        public virtual bool NeedMoreTime
        {
            // True while the animator is not generically idle or while the unit rides something
            // other than the Match transform.
            get { return !_unit.Animator.IsIdleGeneric() || _unit.GetController().IsOnFlyingPlatform; }
        }

        /// <summary>
        /// Invoke remote machine to eat superpil
        /// </summary>
        public void ConsumeSuperpil()
        {
            // Online, the effect is applied only in the server's callback and only when the error
            // string is empty; a failure is logged and nothing is applied. Offline, it is applied
            // at once.
            if (Game.PlayMode != Game.Mode.Offline)
                UnitNetworkController.ConsumePowerup(ItemsCollection.Superpil.ID_INT, (err, newPowerups, newEquippedItems) =>
                {
                    if (string.IsNullOrEmpty(err))
                        ActualConsumeSuperpil();
                    else
                        Debug.LogError("Failed to consume superpil with resoponse: " + err);
                });
            else
                ActualConsumeSuperpil();
        }

        /// <summary>
        /// Adds the SuperPill component and sends the EatSuperpil RPC with no play-mode check,
        /// unlike the InvokeRemote methods.
        /// </summary>
        private void ActualConsumeSuperpil()
        {
            _unit.gameObject.AddComponent<SuperPill>();
            _unit.NetworkController.NetworkObject.CallRpcMethod("EatSuperpil", null);
        }
        #endregion Powerups Usage

        #region Tnt Usage
        /// <summary>
        /// Places the tapped slime: the first trigger hit is taken as the tool, kept while the
        /// other placeholders are destroyed, then moved under PowerUps at full opacity. It is
        /// mirrored remotely, the glue sound plays, the bar item is consumed and half a move is
        /// charged.
        /// </summary>
        private void ActualConsumeSlime()
        {
            var tool = TriggerHitsInfo[0].transform;
            // The tool is a child of the placeholder container (CheckSlimeTap requires it), so it
            // is detached first to survive DestroyChildren.
            tool.parent = null;

            // clear other place holders
            var placeHolders = MatchController.PowerupsPlaceHolders;
            NGUITools.DestroyChildren(placeHolders.transform);
            // The emptied placeholder container is detached and then put under the PowerUps
            // container.
            placeHolders.transform.parent = null;

            Transform powerUpsCont = MatchController.PowerUps;
            placeHolders.transform.parent = powerUpsCont.transform;
            tool.parent = powerUpsCont.transform;

            tool.gameObject.SetMaterialAlpha(1);

            InvokeRemoteToCreateSlime(tool.position);
            SoundManager.Instance.PlayFX("Sfx/glue", true);

            PowerUpsBar.Instance().Consume("SlimePowerUp");
            _unit.ConsumeMoves(0.5f);
        }

        /// <summary>
        /// Only the first trigger hit is considered; it must have a slime name and sit directly
        /// under the placeholder container. It returns true once the request is sent, before any
        /// server reply arrives.
        /// </summary>
        public bool CheckSlimeTap()
        {
            if (IsTriggerHit)
            {
                var hitTransform = TriggerHitsInfo[0].transform;
                if (Names.Props.IsSlime(hitTransform.name) && hitTransform.parent == MatchController.PowerupsPlaceHolders)
                {
                    if (Game.PlayMode != Game.Mode.Offline)
                        UnitNetworkController.ConsumePowerup(ItemsCollection.Slime.ID_INT, (err, newPowerups, newEquippedItems) =>
                        {
                            if (string.IsNullOrEmpty(err))
                                ActualConsumeSlime();
                            else
                                Debug.LogError("Failed to consume SLIME with resoponse: " + err);
                        });
                    else
                        ActualConsumeSlime();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first trigger hit whose name matches exactly, or null.
        /// </summary>
        Transform GetHitInfoOfName(string name)
        {
            for (int i = 0; i < TriggerHitsInfo.Length; i++)
            {
                if (TriggerHitsInfo[i].transform.name == name)
                    return TriggerHitsInfo[i].transform;
            }
            return null;
        }

        /// <summary>
        /// Any trigger hit named TNT counts, not only the first one.
        /// </summary>
        private bool CheckTntTap()
        {
            if (IsTriggerHit)
            {
                var hitInfo = GetHitInfoOfName("TNT");
                if (hitInfo != null)
                {
                    OnTNTPlaceHolderTapped(hitInfo);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Always returns true, including online, where the TNT is planted later in the server
        /// callback and only if no error is reported.
        /// </summary>
        bool OnTNTPlaceHolderTapped(Transform hitTransform)
        {
            if (Game.PlayMode != Game.Mode.Offline)
                UnitNetworkController.ConsumePowerup(ItemsCollection.Tnt.ID_INT, (err, newPowerups, newEquippedItems) =>
                {
                    if (string.IsNullOrEmpty(err))
                        ActualConsumeTNT(hitTransform);
                    else
                        Debug.LogError("Failed to consume TNT with resoponse: " + err);
                });
            else
                ActualConsumeTNT(hitTransform);
            return true;
        }

        /// <summary>
        /// Activates an explosion placeholder at the tapped spot, locks camera panning, mirrors the
        /// plant remotely and adds the unit to the placeholder's ReferenceList; unlike slime and
        /// matches, no moves are charged here.
        /// </summary>
        void ActualConsumeTNT(Transform hitTransform)
        {
            var explosionPlaceHolder = TNT.ActivateExplosionPlaceHolder(hitTransform.position);
            _cameraBehaviour.LockPanning = true;

            InvokeRemoteToPlantTNT(hitTransform.position);

            explosionPlaceHolder.GetComponent<ReferenceList>().Objects.Add(_unit.gameObject);

            PowerUpsBar.Instance().Consume("TNTPowerUp");
        }
        #endregion Tnt Usage

        #region Matches
        /// <summary>
        /// Detaches the tapped placeholder before clearing the others so it survives, puts it under
        /// the object named Powerups, mirrors and lights the flame, charges 2.5 moves and locks
        /// camera panning.
        /// </summary>
        void ActualConsumeMatches(Transform hitTransform)
        {
            hitTransform.parent = null;
            MatchController.ClearPowerUpPlaceHolders();
            GameObject powerUpsCont = Names.FindGoOfName("Powerups");
            hitTransform.parent = powerUpsCont.transform;
            InvokeRemoteToFlame(hitTransform.position);
            Fire.Flame(hitTransform.gameObject);
            _unit.ConsumeMoves(2.5f);
            _cameraBehaviour.LockPanning = true;

            PowerUpsBar.Instance().Consume("MatchesPowerUp");
        }

        /// <summary>
        /// Checks for the tapped trigger named "FirePlaceHolder"
        /// </summary>
        /// <returns></returns>
        private bool CheckMatchesTap()
        {
            // Any trigger hit named FirePlaceHolder counts, not only the first one.
            if (IsTriggerHit)
            {
                var hitInfo = GetHitInfoOfName("FirePlaceHolder");
                if (hitInfo != null)
                {
                    OnMatchesPlaceHolderTapped(hitInfo);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Online, the matches are used only in the server callback and only when the error string
        /// is empty; offline they are used at once.
        /// </summary>
        void OnMatchesPlaceHolderTapped(Transform hitTransform)
        {
            if (Game.PlayMode != Game.Mode.Offline)
                UnitNetworkController.ConsumePowerup(ItemsCollection.Matches.ID_INT, (err, newPowerups, newEquippedItems) =>
                {
                    if (string.IsNullOrEmpty(err))
                        ActualConsumeMatches(hitTransform);
                    else
                        Debug.LogError("Failed to consume Matches with resoponse: " + err);
                });
            else
                ActualConsumeMatches(hitTransform);
        }

        /// <summary>
        /// Consumes a place holder and turns it into Tnt/Matches etc
        /// </summary>
        /// <param name="hitTransform"></param>
        public void OnPlaceHolderTapped(Transform hitTransform)
        {
            // Dispatches on the exact name. TNT goes through the server-consume path; trampoline
            // and fire pick the placeholder child closest to the tapped position, and fire uses
            // ActualConsumeMatches directly. Any other name is ignored.
            if ("TNT" == hitTransform.name)
            {
                OnTNTPlaceHolderTapped(hitTransform);
                return;
            }
            if ("TrampolinePlaceHolder" == hitTransform.name)
            {
                Transform placeHolders = MatchController.PowerupsPlaceHolders;
                // Collects the placeholder container's children to pick the one closest to the
                // tapped position.
                var phList = placeHolders.GetComponentsInOnlyChildren<Transform>(true);
                var closest = MathExtensions.GetClosest<Transform>(hitTransform.position, phList);
                UnitJumpUp.TransitTo(_unit, closest.transform);
                return;
            }
            if ("FirePlaceHolder" == hitTransform.name)
            {
                Transform placeHolders = MatchController.PowerupsPlaceHolders;
                var phList = placeHolders.GetComponentsInOnlyChildren<Transform>(true);
                var closest = MathExtensions.GetClosest<Transform>(hitTransform.position, phList);
                ActualConsumeMatches(closest);
                return;
            }
        }

        #endregion

        /// <summary>
        /// Waits for a frame and called Check for Taps, used to avoid unity conflict when using some features.
        /// </summary>
        public void DelayedCheckForTaps()
        {
            // The coroutine runs on the unit, so it stops if the unit's GameObject is deactivated
            // before the next frame.
            _unit.StartCoroutine(DelayedCheckForTapsRoutine());
        }

        IEnumerator DelayedCheckForTapsRoutine()
        {
            yield return Globals.Instance.NextFrameWaiter;
            CheckForTaps();
        }

        /// <summary>
        /// Handles a tap only when moves remain and the unit is not busy. Placeholders are checked
        /// in the order slime, TNT, matches, and the first that matches wins and returns with Busy
        /// still set. Otherwise the ray is tested against the level, turned into an end point and a
        /// path. Each failure clears Busy; a found path keeps it set until OnMovesMade.
        /// </summary>
        public void CheckForTaps()
        {
            if (_unit.MadeMoves < _unit.TurnMoves && !Busy)
            {
                Busy = true;

                // The ray goes from the main camera through the mouse position.
                var ray = UnityEngine.Camera.main.ScreenPointToRay(Input.mousePosition);

                CheckForTappedTriggers(ray);

                if (CheckSlimeTap())
                    return;

                if (CheckTntTap())
                    return;

                if (CheckMatchesTap())
                    return;

                // The walk ray uses every layer except Triggers, so trigger volumes do not block
                // taps on the level.
                int mask = LayerExtensions.GetMaskForAllBut("Triggers");

                if (Physics.Raycast(ray, out _cachedHit, 100, mask))
                {
					
					// Hits on objects with no parent are ignored as tap targets.
					if(_cachedHit.transform.parent == null)
					{
						Busy = false;
						return;
					}

                    // The node is refreshed so EntityNode matches the current position before a
                    // jump or path is started.
                    CalculateEntityNode();

                    // A jump-down target is checked before any path finding and takes priority
                    // over it.
                    if (TryJumpDown())
                        return;

                    var endNode = _unit.PathFinder.Grid.GetNodeAtWorldPosition(_cachedHit.point);

                    Vector3? endPoint = GetEndPoint(_cachedHit.transform.GetComponent<TiledObjects.TiledObject>(), endNode);

                    var targetIsValid = endPoint != null;

                    if (!targetIsValid)
                    {
                        Busy = false;
                        return;
                    }

                    var startPosition = GetStartPoint(endPoint.Value);

                    // When a path is found, the route balls are shown, the tap is mirrored,
                    // leftover placeholders are cleared and the unit starts to follow.
                    if (_unit.PathFinder.FindPathPoints(startPosition, endPoint.Value) != null)
                    {
                        PathViewer.Instance.PopulateViewer();
                        InvokeRemoteToFindPath();
                        MatchController.ClearPowerUpPlaceHolders();

                        TryFollowPath();
                    }
                    else
                        Busy = false;
                }
                else
                {
                    Busy = false;
                }
            }
        }

        /// <summary>
        /// Path finding toward an object without a tap: it sends no FindPath RPC and clears Busy
        /// only when the end point is invalid, not when no path is found.
        /// </summary>
        public bool TryFindPathTo(TiledObject targetTo)
        {
            var startPosition = GetStartPoint(targetTo.CachedTransform.position);
            var endNode = _unit.PathFinder.Grid.GetNodeAtWorldPosition(targetTo.CachedTransform.position);

            Vector3? endPoint = GetEndPoint(targetTo, endNode);

            var targetIsValid = endPoint != null;

            if (!targetIsValid)
            {
                Busy = false;
                return false;
            }

            if (_unit.PathFinder.FindPathPoints(startPosition, endPoint.Value) != null)
            {
                PathViewer.Instance.PopulateViewer();
                MatchController.ClearPowerUpPlaceHolders();

                return TryFollowPath();
            }

            return false;
        }

        /// <summary>
        /// A nearby slime blocks movement: only the CheckForSlime RPC is sent and false is
        /// returned. Otherwise the follow is mirrored, FollowPath starts it and OnMovementStarted
        /// is raised with 0.
        /// </summary>
        private bool TryFollowPath()
        {
            float timeToFinish = 0;
            bool isMoving = false;
            if (CheckForSlime() == false)
            {
                InvokeRemoteToFollowPath();
                isMoving = !(FollowPath() == MovingObject.States.Idle);
                OnMovementStarted(timeToFinish);
            }
            else
                InvokeRemoteToCheckForSlime();
            return isMoving;
        }

        /// <summary>
        /// For a jump-down target, builds a short path whose points carry no nodes, enters JumpDown
        /// with the hit transform, mirrors it and raises OnMovementStarted with 0.5.
        /// </summary>
        public bool TryJumpDown()
        {
            if (UnitJumpDownState.IsJumpDownTarget(_cachedHit.collider.transform, _unit))
            {
                // A drop of more than 2 units gives 3 points, otherwise 2.
                int length = _unit.transform.position.y - _cachedHit.transform.position.y > 2 ? 3 : 2;

                _unit.PathFinder.ClearPath();
                _unit.PathFinder.Path = new PathFinder.PathPoint[length];
                for (int i = 0; i < length; i++)
                {
                    // Each point is one unit lower, starting 0.5 below and 1 back in z; e.g. unit
                    // at (4,5,0) with 3 points gives (4,4.5,-1), (4,3.5,-1) and (4,2.5,-1).
                    _unit.PathFinder.Path[i].Set(null, _unit.transform.position - (new Vector3(0, 0.5f + i, 1)));
                }
                PathViewer.Instance.PopulateViewer();

                _unit.Fsm.ChangeState(MovingObject.States.JumpDown, _cachedHit.collider.transform);
                InvokeRemoteToJumpDown(_cachedHit.collider.transform.position);
                OnMovementStarted(.5f);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only when idle: if the unit stands on no grid node, it is snapped back through
        /// AlignToNode.
        /// </summary>
        public void AlignOnNodeIfFlying()
        {
            if (_unit.Animator.IsIdle())
            {
                CalculateEntityNode();
                if (_entityNode == null)
                    AlignToNode();
            }
        }

        /// <summary>
        /// Starts from the unit's position, lifted to its visual centre while idle on a ladder; a
        /// whole-number x is moved half a unit away from the target.
        /// </summary>
        public Vector3 GetStartPoint(Vector3 targetPos)
        {
            Vector3 startPosition = _unit.CachedTransform.position;
            if (_unit.Animator.IsLadderIdle())
                startPosition.y = _unit.VisualYCenter;
            //Same reason as initial point
            if (startPosition.x == Mathf.Floor(startPosition.x))
            {
                // E.g. start x 5.0 and target x 7 gives an offset of -1, so x becomes 4.5.
                float offSetX = targetPos.x > startPosition.x ? -1 : 1;
                startPosition.x += offSetX * 0.5f;
            }
            return startPosition;
        }

        /// <summary>
        /// Returns null for a missing object. A node with a platform returns its own position. A
        /// ladder or stair resolves to the platform below it when the unit is higher, or the one on
        /// top otherwise, and gives null when that node has no platform. Anything else gives null.
        /// </summary>
        public Vector3? GetEndPoint(TiledObject to, Node endNode)
        {
            if (to == null)
                return null;
            Vector3? toPosition = null;

            if (endNode && endNode.HasPlatform())
            {
                toPosition = endNode.Position;
                return toPosition;
            }

            // When the unit is above the ladder the platform below it is chosen, otherwise the
            // platform on top of it.
            if (Tags.IsLadder(to.transform.tag))
            {
                var node = _unit.transform.position.y > to.transform.position.y ? LevelBuilder.Layer.GetBelowPlatformNode(to) : LevelBuilder.Layer.GetTopPlatformNode(to);
                if (node != null && node.HasPlatform())
                    toPosition = node.Position;
                else
                    toPosition = null;
            }

            if (Tags.IsStairs(to.transform.tag))
            {
                var node = _unit.transform.position.y > to.transform.position.y ? LevelBuilder.Layer.GetBelowPlatformNodeForStair(to) : LevelBuilder.Layer.GetTopPlatformNodeForStair(to);
                if (node != null && node.HasPlatform())
                    toPosition = node.Position;
                else
                    toPosition = null;
            }
            return toPosition;
        }

        #region Movement Controls, Used to change Unit.MadeMoves by player or Path State

        /// <summary>
        /// Counts one move, removes the route ball at the next index before that index advances,
        /// then moves on to the next target; adjustDirection is not read.
        /// </summary>
        public void ConsumeStep(bool adjustDirection)
        {
            _unit.MadeMoves++;
            PathViewer.Instance.RemovePathBallAt(_unit.NextPointIndex);
            _unit.GetController().SetNextTarget();
        }

        /// <summary>
        /// Marks the turn as fully spent and removes every route ball; the path itself is left in
        /// place.
        /// </summary>
        public void ConsumeTotalTurn()
        {
            _unit.MadeMoves = _unit.TurnMoves;
            PathViewer.Instance.RemoveBalls();
        }
        #endregion Move Controls

        #region Remote Commands invoked
        /// <summary>
        /// Online only. The tapped point, not the computed end point, is sent together with the
        /// unit's position, each serialized on its own and then wrapped in one serialized
        /// NetworkMessage.
        /// </summary>
        public void InvokeRemoteToFindPath()
        {
            if (Game.PlayMode == Game.Mode.Online)
            {
                var target = new SerializableVector(_cachedHit.point);
                var myPos = new SerializableVector(_unit.transform.position);

                var rawTargetPos = JsonSerialization.Serialize(target);
                var rawUnitPos = JsonSerialization.Serialize(myPos);
                // Command carries the unit position and Target the tapped point.
                var netMsg = new NetworkMessage() { Command = rawUnitPos, Target = rawTargetPos };
                var finalMsg = JsonSerialization.Serialize(netMsg);

                _unit.NetworkController.NetworkObject.CallRpcMethod("FindPathRPC", finalMsg);
            }
        }

        /// <summary>
        /// Online only; sends the unit's position at the moment it starts to follow.
        /// </summary>
        public void InvokeRemoteToFollowPath()
        {
            if (Game.PlayMode == Game.Mode.Online)
            {
                var myPos = new SerializableVector(_unit.transform.position);
                var rawUnitPos = JsonSerialization.Serialize(myPos);
                _unit.NetworkController.NetworkObject.CallRpcMethod("FollowRemotePath", rawUnitPos);
            }
        }

        public void InvokeRemoteToCheckForSlime()
        {
            if (Game.PlayMode == Game.Mode.Online)
                _unit.NetworkController.NetworkObject.CallRpcMethod("CheckForSlime", null);
        }

        /// <summary>
        /// This method and each one after it in this region does nothing unless the mode is Online,
        /// then sends the serialized position under its own RPC name.
        /// </summary>
        public void InvokeRemoteToPlantTNT(Vector3 at)
        {
            if (Game.PlayMode == Game.Mode.Online)
            {
                var pos = new SerializableVector(at);
                var rawPos = JsonSerialization.Serialize(pos);
                _unit.NetworkController.NetworkObject.CallRpcMethod("PlantTNT", rawPos);
            }
        }

        public void InvokeRemoteToPickupTorch(Vector3 at)
        {
            if (Game.PlayMode == Game.Mode.Online)
            {
                var pos = new SerializableVector(at);
                var rawPos = JsonSerialization.Serialize(pos);
                _unit.NetworkController.NetworkObject.CallRpcMethod("PickupTorch", rawPos);
            }
        }

        public void InvokeRemoteToPullLever(Vector3 at)
        {
            if (Game.PlayMode == Game.Mode.Online)
            {
                var pos = new SerializableVector(at);
                var rawPos = JsonSerialization.Serialize(pos);
                _unit.NetworkController.NetworkObject.CallRpcMethod("PullLever", rawPos);
            }
        }

        public void InvokeRemoteToSearchVase(Vector3 at)
        {
            if (Game.PlayMode == Game.Mode.Online)
            {
                var pos = new SerializableVector(at);
                var rawPos = JsonSerialization.Serialize(pos);
                _unit.NetworkController.NetworkObject.CallRpcMethod("SearchVase", rawPos);
            }
        }

        public void InvokeRemoteToCreateTreasure(Vector3 at)
        {
            if (Game.PlayMode == Game.Mode.Online)
            {
                var pos = new SerializableVector(at);
                var rawPos = JsonSerialization.Serialize(pos);
                _unit.NetworkController.NetworkObject.CallRpcMethod("CreateTreasure", rawPos);
            }
        }

        public void InvokeRemoteToCreateSlime(Vector3 at)
        {
            if (Game.PlayMode == Game.Mode.Online)
            {
                var pos = new SerializableVector(at);
                var rawPos = JsonSerialization.Serialize(pos);
                _unit.NetworkController.NetworkObject.CallRpcMethod("CreateSlime", rawPos);
            }
        }

        public void InvokeRemoteToCreateTrampoline(Vector3 at)
        {
            if (Game.PlayMode == Game.Mode.Online)
            {
                var pos = new SerializableVector(at);
                var rawPos = JsonSerialization.Serialize(pos);
                _unit.NetworkController.NetworkObject.CallRpcMethod("CreateTrampoline", rawPos);
            }
        }

        public void InvokeRemoteToFlame(Vector3 at)
        {
            if (Game.PlayMode == Game.Mode.Online)
            {
                var pos = new SerializableVector(at);
                var rawPos = JsonSerialization.Serialize(pos);
                _unit.NetworkController.NetworkObject.CallRpcMethod("Flame", rawPos);
            }
        }

        public void InvokeRemoteToJumpDown(Vector3 at)
        {
            if (Game.PlayMode == Game.Mode.Online)
            {
                var pos = new SerializableVector(at);
                var rawPos = JsonSerialization.Serialize(pos);
                _unit.NetworkController.NetworkObject.CallRpcMethod("JumpDown", rawPos);
            }
        }

        public void InvokeRemoteToThrowWhip()
        {
            if (Game.PlayMode == Game.Mode.Online)
            {
                _unit.NetworkController.NetworkObject.CallRpcMethod("ThrowWhip", null);
            }
        }
        #endregion R I

        /// <summary>
        /// The trigger callback is always removed; tap handlers are removed only while a Game
        /// instance exists, and the one removed depends on the current play mode.
        /// </summary>
        public void RemoveListenerFunctions()
        {
            _unit.OnTriggerEntered -= OnTriggerEnter;
            // Removing a handler that was never added leaves a C# event unchanged, so units that
            // never subscribed still get here without error.
            if (Universal.Patterns.SingletonBehaviour<Game>.IsInstanceCreated())
            {
                if (Game.PlayMode == Game.Mode.Offline)
                    CenterEvents.Current.OnTap -= OnTapOffline;
                else
                    CenterEvents.Current.OnTap -= OnTap;
            }
        }

        /// <summary>
        /// Rounds the height to a whole number; Mathf.Round sends halves to the even value, so 2.5
        /// gives 2 and 3.5 gives 4.
        /// </summary>
        public void ClampOnGround()
        {
            _unit.transform.SetY(Mathf.Round(_unit.transform.position.y));
        }

        /// <summary>
        /// Snaps the unit's feet 0.5 below the node centre, matching the 0.5 offset used for path
        /// points; with no node it falls back to the last valid target.
        /// </summary>
        public void AlignToNode()
        {
            CalculateEntityNode();

            if (_entityNode != null)
                _unit.CachedTransform.position = _entityNode.Position - (Vector3.up * 0.5f);
            else
                ForceOnLastValidTarget();
        }

        public void ForceOnLastValidTarget()
        {
            _unit.CachedTransform.position = _unit.LastValidTarget;
        }

        /// <summary>
        /// Ends a walk: the path is cleared, the Busy flag held since the tap is released, and
        /// listeners are notified.
        /// </summary>
        public void OnMovesMade()
        {
            _unit.PathFinder.ClearPath();
            Busy = false;

            OnMovesMadeAction();//Invoke Event
        }

        /// <summary>
        /// Just for MovingObjects
        /// </summary>
        public virtual void Decide()
        {
            //Shadow class for enemy unit use
        }
    }
}
