/*
 * Runs the in-battle power-ups tray: a toggle button opens a scrolling strip of item buttons, and
 * each item button starts placement or an action for the game's active unit. Awake finds the
 * buttons already in the scene and builds the ID-to-creator tables. The Start coroutine then waits
 * for the player profile, creates missing buttons from Resources prefabs for the equipped items
 * and the active unit's feature, sizes the strip, binds clicks and hides the tray. Showing and
 * hiding shift the camera-follow offset by 0.7 and clear placeholders through the MatchController.
 * Consumed buttons are removed one by one, and an empty strip destroys the whole bar.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BattleScene;
using Data;
using GamePlay;
using TiledObjects.Props;
using UI;
using Universal.Common;
using Universal.Patterns;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

namespace UI.BattleScene
{
    public class PowerUpsBar : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; if several bars are alive, the last one to wake
        /// is the one returned.
        /// </summary>
        private static PowerUpsBar _instance = null;

        private UIButton _powerupsButton;

        /// <summary>
        /// Backdrop behind the strip; its alpha is 1 while the tray is open and 0 while it is
        /// closed.
        /// </summary>
        [HideInInspector] public UIWidget Ghost;

        /// <summary>
        /// Every live item button, used for collider, drag and removal passes; scene buttons join
        /// in ResolveRefs and created ones in the Add*Button methods.
        /// </summary>
        private List<UIButton> _buttons = new List<UIButton>();

        private UIButton _tntButton;
        private UIButton _slimeButton;
        private UIButton _whipButton;
        private UIButton _jumpButton;
        private UIButton _climbButton;
        private UIButton _superpilButton;
        private UIButton _trampolineButton;
        private UIButton _matchesButton;

        /// <summary>
        /// Item-to-button map; a null value means the button was neither found in the scene nor
        /// created yet, and each Add*Button writes its new button here.
        /// </summary>
        public Dictionary<CommonDataItem, UIButton> Powerups =
            new Dictionary<CommonDataItem, UIButton>();

        public Dictionary<FeatureItem, UIButton> FeatureItems =
            new Dictionary<FeatureItem, UIButton>();

        /// <summary>
        /// Creator for each equippable item, keyed by ID_INT; FillInventory calls one per equipped
        /// ID, and an ID with no entry throws KeyNotFoundException.
        /// </summary>
        private Dictionary<int, Action> PlugActions = new Dictionary<int, Action>();
        /// <summary>
        /// Same idea for the unit-specific feature, keyed by the profile's ActiveUnit value.
        /// </summary>
        private Dictionary<int, Action> FeaturePlugActions = new Dictionary<int, Action>();

        private UIWrapContent _wrapper;

        private MatchController _matchController;
        private bool _visible = true;
        /// <summary>
        /// Debounce flags: a tap sets one and an Invoke clears it 0.2 s later, so further taps
        /// inside that window do nothing. The icon locker covers item buttons, the button locker
        /// the main toggle.
        /// </summary>
        private bool _powerupsIconLocker;
        private bool _powerupsButtonLocker;

        public event Action OnPowerupsTapped = () => { };

        public static bool IsInstanceCreated()
        {
            return _instance != null;
        }

        public static PowerUpsBar Instance()
        {
            return _instance;
        }

        /// <summary>
        /// Must run before anything reads Ghost, _wrapper or _powerupsButton, which is why Awake
        /// calls it first. Buttons not present in the scene stay null here and are left out of
        /// _buttons.
        /// </summary>
        private void ResolveRefs()
        {
            _tntButton = Names.FindComponentOfName<UIButton>("TNTPowerUp");
            _slimeButton = Names.FindComponentOfName<UIButton>("SlimePowerUp");
            _whipButton = Names.FindComponentOfName<UIButton>("WhipPowerUp");
            _superpilButton = Names.FindComponentOfName<UIButton>("SuperpilPowerUp");
            _trampolineButton = Names.FindComponentOfName<UIButton>("TrampolinePowerUp");
            _matchesButton = Names.FindComponentOfName<UIButton>("MatchesPowerUp");
            foreach (var button in new[] { _tntButton, _slimeButton, _whipButton, _superpilButton, _trampolineButton, _matchesButton })
                if (button != null)
                    _buttons.Add(button);
            
            Powerups[ItemsCollection.Tnt] = _tntButton;
            Powerups[ItemsCollection.Trampoline] = _trampolineButton;
            Powerups[ItemsCollection.Slime] = _slimeButton;
            Powerups[ItemsCollection.Superpil] = _superpilButton;
            Powerups[ItemsCollection.Matches] = _matchesButton;
            
            PlugActions[ItemsCollection.Tnt.ID_INT] = AddTntButton;
            PlugActions[ItemsCollection.Trampoline.ID_INT] = AddTrampolineButton;
            PlugActions[ItemsCollection.Slime.ID_INT] = AddSlimeButton;
            PlugActions[ItemsCollection.Superpil.ID_INT] = AddSuperpilButton;
            PlugActions[ItemsCollection.Matches.ID_INT] = AddMatchesButton;

            FeatureItems[ItemsCollection.Whip] = _whipButton;
            FeatureItems[ItemsCollection.Climb] = _climbButton;
            FeatureItems[ItemsCollection.Jump] = _jumpButton;
            FeaturePlugActions[ItemsCollection.Whip.ID_INT] = AddWhipButton;
            FeaturePlugActions[ItemsCollection.Jump.ID_INT] = AddJumpButton;
            FeaturePlugActions[ItemsCollection.Climb.ID_INT] = AddClimbButton;

            _wrapper = Names.FindComponentOfName<UIWrapContent>("Wrapper", true);
            _powerupsButton =
                Names.FindComponentOfName<UIButton>("PowerUpsButton", true);
            Ghost =
                Names.FindComponentOfName<UIWidget>("PowerUpsBarGhost", true);

            _matchController = FindObjectOfType<MatchController>();
            
            // Starts unlocked so the Visible setter works; RemoveButton sets it outside offline
            // play.
            Locked = false;
        }

        /// <summary>
        /// Turns off the ghost collider and dragging on every button so the strip can no longer be
        /// scrolled; nothing here turns them back on.
        /// </summary>
        public void CancelScroll()
        {
            Ghost.transform.EnableCollider(false);

            foreach (var button in _buttons)
            {
                var drag = button.GetComponent<UIDragScrollView>();
                drag.enabled = false;
            }
        }

        /// <summary>
        /// Clearing first keeps a second bind from stacking a duplicate handler; null buttons are
        /// those neither in the scene nor created.
        /// </summary>
        private void BindIfNotNull(UIButton button, EventDelegate.Callback callback)
        {
            if (button != null)
            {
                button.onClick.Clear();
                button.onClick.Add(new EventDelegate(callback));
            }
        }

        public void SetButtonVisible(bool value)
        {
            _powerupsButton.gameObject.SetActive(value);
            _powerupsButton.transform.EnableCollider(value);
            _powerupsButton.isEnabled = value;

            // Switching the object off and on again makes Unity rerun OnDisable and OnEnable on
            // its components, so they refresh after it is re-shown.
            if (value)
            {
                _powerupsButton.gameObject.SetActive(false);
                _powerupsButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Reads the GameObject's active state, not _visible; the two differ after Start's Hide,
        /// which leaves the object active with _visible false.
        /// </summary>
        public bool Visible
        {
            get { return gameObject.activeSelf; }

            set
            {
                // While locked, Toggle and any other writer change nothing, so the tray keeps its
                // current state.
                if (Locked)
                    return;

                gameObject.SetActive(value);
                
                if (value)
                    Show();
                else
                    Hide();
            }
        }

        /// <summary>
        /// Runs after the inventory is filled in Start, so buttons made by the Add*Button methods
        /// get bound too; buttons still null are skipped.
        /// </summary>
        private void AttachDelegates()
        {
            _powerupsButton.onClick.Clear();
            _powerupsButton.onClick.Add(new EventDelegate(OnPowerUpsButtonTapped));

            BindIfNotNull(_tntButton, OnTntTapped);
            BindIfNotNull(_slimeButton, OnSlimeTapped);
            BindIfNotNull(_superpilButton, OnSuperpilTapped);
            BindIfNotNull(_trampolineButton, OnTrampolineTapped);
            BindIfNotNull(_matchesButton, OnMatchesTapped);
            BindIfNotNull(_whipButton, OnWhipTapped);
            BindIfNotNull(_climbButton, OnClimbTapped);
            BindIfNotNull(_jumpButton, OnJumpTapped);
        }

        /// <summary>
        /// Only the main toggle is unbound; item buttons keep their handlers.
        /// </summary>
        private void DetachDelegates()
        {
            _powerupsButton.onClick.Clear();
        }

        private void OnDestroy()
        {
            DetachDelegates();
            _instance = null;
        }

        private void Awake()
        {
            // _instance is set here, before any Start runs, so other components can reach the bar
            // from their own Start.
            ResolveRefs();

            Ghost.alpha = 0f;

            _instance = this;

            _powerupsIconLocker = false;
            _powerupsButtonLocker = false;
        }

        void UnlockPowerupsIcons()
        {
            _powerupsIconLocker = false;
        }

        /// <summary>
        /// Coroutine: waits one frame through the shared waiter, then polls each frame until the
        /// profile exists, since the inventory comes from it. Filling must come before FitScroller,
        /// which sizes from the wrapper's child count, and before AttachDelegates, which binds the
        /// created buttons. Because _visible starts true, the closing Hide also applies the +0.7
        /// camera offset once.
        /// </summary>
        IEnumerator Start()
        {
            yield return Common.Globals.Instance.NextFrameWaiter;

            while (PlayerProfile.Current == null)
                yield return null;


            if (SceneManager.GetActiveScene().name == "Tutorial")
                FillTutorialInventory();
            else
                FillInventory();

            FitScroller();
            AttachDelegates();
            Hide();
        }

        /// <summary>
        /// Creates the button from its Resources prefab only if none exists, so repeated calls add
        /// at most one. Copying the prefab's name keeps the button findable by RemoveButton and
        /// Consume, and parenting it under the wrapper is what makes FitScroller count it.
        /// </summary>
        void AddTntButton()
        {
            if (_tntButton == null)
            {
                var tntPrefab =
                    Resources.Load<UIButton>("PowerUpsIcons/TNTPowerUp");
                _tntButton = Instantiate(tntPrefab);
                _tntButton.name = tntPrefab.name;
                _tntButton.transform.parent = _wrapper.transform;
                _tntButton.transform.Reset();
                Powerups[ItemsCollection.Tnt] = _tntButton;
                _buttons.Add(_tntButton);
            }
        }

        /// <summary>
        /// Same pattern as AddTntButton; the name copied here must equal the string
        /// OnSuperpilTapped passes to Consume.
        /// </summary>
        void AddSuperpilButton()
        {
            if (_superpilButton == null)
            {
                var superpilPrefab =
                    Resources.Load<UIButton>("PowerUpsIcons/SuperpilPowerUp");
                _superpilButton = Instantiate(superpilPrefab);
                _superpilButton.name = superpilPrefab.name;
                _superpilButton.transform.parent =  _wrapper.transform;
                _superpilButton.transform.Reset();
                Powerups[ItemsCollection.Superpil] = _superpilButton;
                _buttons.Add(_superpilButton);
            }
        }

        void AddSlimeButton()
        {
            if (_slimeButton == null)
            {
                var slimePrefab =
                    Resources.Load<UIButton>("PowerUpsIcons/SlimePowerUp");
                _slimeButton = Instantiate(slimePrefab);
                _slimeButton.name = slimePrefab.name;
                _slimeButton.transform.parent = _wrapper.transform;
                _slimeButton.transform.Reset();
                Powerups[ItemsCollection.Slime] = _slimeButton;
                _buttons.Add(_slimeButton);
            }
        }

        void AddMatchesButton()
        {
            if (_matchesButton == null)
            {
                var matchesPrefab =
                    Resources.Load<UIButton>("PowerUpsIcons/MatchesPowerUp");
                _matchesButton = Instantiate(matchesPrefab);
                _matchesButton.name = matchesPrefab.name;
                _matchesButton.transform.parent = _wrapper.transform;
                _matchesButton.transform.Reset();
                Powerups[ItemsCollection.Matches] = _matchesButton;
                _buttons.Add(_matchesButton);
            }
        }

        void AddTrampolineButton()
        {
            if (_trampolineButton == null)
            {
                var trampolinePrefab =
                    Resources.Load<UIButton>("PowerUpsIcons/TrampolinePowerUp");
                _trampolineButton = Instantiate(trampolinePrefab);
                _trampolineButton.name = trampolinePrefab.name;
                _trampolineButton.transform.parent = _wrapper.transform;
                _trampolineButton.transform.Reset();
                Powerups[ItemsCollection.Trampoline] = _trampolineButton;
                _buttons.Add(_trampolineButton);
            }
        }

        /// <summary>
        /// The three feature creators below follow the same pattern and are reached through
        /// FeaturePlugActions.
        /// </summary>
        void AddWhipButton()
        {
            if (_whipButton == null)
            {
                var whipPrefab =
                    Resources.Load<UIButton>("PowerUpsIcons/WhipPowerUp");
                _whipButton = Instantiate(whipPrefab);
                _whipButton.name = whipPrefab.name;
                _whipButton.transform.parent = _wrapper.transform;
                _whipButton.transform.Reset();
                Powerups[ItemsCollection.Whip] = _whipButton;
                _buttons.Add(_whipButton);
            }
        }

        void AddClimbButton()
        {
            if (_climbButton == null)
            {
                var climbPrefab =
                    Resources.Load<UIButton>("PowerUpsIcons/ClimbPowerUp");
                _climbButton = Instantiate(climbPrefab);
                _climbButton.name = climbPrefab.name;
                _climbButton.transform.parent = _wrapper.transform;
                _climbButton.transform.Reset();
                Powerups[ItemsCollection.Climb] = _climbButton;
                _buttons.Add(_climbButton);
            }
        }

        void AddJumpButton()
        {
            if (_jumpButton == null)
            {
                var jumpPrefab =
                    Resources.Load<UIButton>("PowerUpsIcons/JumpPowerUp");
                _jumpButton = Instantiate(jumpPrefab);
                _jumpButton.name = jumpPrefab.name;
                _jumpButton.transform.parent = _wrapper.transform;
                _jumpButton.transform.Reset();
                Powerups[ItemsCollection.Jump] = _jumpButton;
                _buttons.Add(_jumpButton);
            }
        }

        /// <summary>
        /// Disables the BoxCollider on each item button, leaving the main toggle untouched.
        /// </summary>
        public void DisableAllColliders()
        {
            foreach (var button in _buttons)
            {
                button.GetComponent<BoxCollider>().enabled = false;
            }
        }

        /// <summary>
        /// Each equipped ID runs its creator; a repeated ID creates nothing new because every Add
        /// method checks for an existing button. The active unit's feature is added last.
        /// </summary>
        private void FillInventory()
        {
            foreach (var powerup in PlayerProfile.Current.EquippedPowerups)
                PlugActions[powerup].Invoke();

            FeaturePlugActions[PlayerProfile.Current.ActiveUnit].Invoke();
        }

        /// <summary>
        /// Ignores the equipped list and adds six item buttons, then the active unit's feature; if
        /// that feature is the whip, the second AddWhipButton call does nothing.
        /// </summary>
        private void FillTutorialInventory()
        {
            AddTntButton();
            AddSuperpilButton();
            AddSlimeButton();
            AddWhipButton();
            AddMatchesButton();
            AddTrampolineButton();

            FeaturePlugActions[PlayerProfile.Current.ActiveUnit].Invoke();
        }

        /// <summary>
        /// Lookup is by GameObject name, and an unknown name changes nothing. The button is
        /// detached from the wrapper before Destroy because Unity destroys the object only at frame
        /// end, while FitScroller reads the child count right away. Outside offline play, a removal
        /// also locks the bar so Visible can no longer change.
        /// </summary>
        private void RemoveButton(string buttonName)
        {
            var button =
                _buttons.Find(bt => bt.name == buttonName);

            if (button != null)
            {
                button.transform.parent = null;
                _buttons.Remove(button);
                if (Game.PlayMode != Game.Mode.Offline)
                    Locked = true;
                Destroy(button.gameObject);
                FitScroller();
            }
        }

        /// <summary>
        /// With no children left it unbinds and destroys both the toggle and the bar, then returns
        /// before any sizing. Otherwise the count is clamped to 1..4: with an itemSize of 100, six
        /// buttons give 4 × 100 + 50 = 450 and one button gives 150.
        /// </summary>
        private void FitScroller()
        {
            if (_wrapper.transform.childCount == 0)
            {
                DetachDelegates();
                Destroy(_powerupsButton.gameObject);
                Destroy(gameObject);
                return;
            }

            int count = _wrapper.transform.childCount;
            count = Mathf.Clamp(count, 1, 4);

            var width = count * _wrapper.itemSize + 50;
            // Setting the width while the pivot is Left keeps the left edge in place, so the bar
            // grows or shrinks to the right; the pivot then goes back to Center.
            transform.GetComponent<UIWidget>().pivot = UIWidget.Pivot.Left;
            transform.GetComponent<UIWidget>().width = width;
            transform.GetComponent<UIWidget>().pivot = UIWidget.Pivot.Center;

            // Places the strip just right of the toggle; Show repeats this each time the tray
            // opens.
            _wrapper.transform.position = _powerupsButton.transform.position + Vector3.right * 0.3f;

            // A single button has nothing to scroll, so dragging is turned off on it and on the
            // ghost.
            if (_wrapper.transform.childCount == 1)
            {
                _wrapper.GetComponentInChildren<UIDragScrollView>().enabled = false;
                Ghost.GetComponentInChildren<UIDragScrollView>().enabled = false;
            }

            _wrapper.WrapContent();
            _wrapper.SortBasedOnScrollMovement();
        }

        /// <summary>
        /// Clears the unit's current path and marks TNT spots on the match's placeholders, with a
        /// filter that rejects metal tags. The Invoke string must match UnlockPowerupsIcons
        /// exactly, because Unity finds the method by name.
        /// </summary>
        private void OnTntTapped()
        {
            if (!_powerupsIconLocker)
            {
                _powerupsIconLocker = true;
                Invoke("UnlockPowerupsIcons", 0.2f);
                SingletonBehaviour<Game>.Instance.ActiveUnit.PathFinder.ClearPath();
                TiledObjects.DestructiveTiledObject.PlacePossibles(
                    _matchController.PowerupsPlaceHolders, "TNT", null, tag => !Tags.IsMetal(tag), true);
            }
        }

        private void OnSlimeTapped()
        {
            if (!_powerupsIconLocker)
            {
                _powerupsIconLocker = true;
                Invoke("UnlockPowerupsIcons", 0.2f);
                SingletonBehaviour<Game>.Instance.ActiveUnit.PathFinder.ClearPath();
                TiledObjects.Slime.PlacePossibles(
                    _matchController.PowerupsPlaceHolders);
            }
        }

        /// <summary>
        /// The lock is taken even when the unit is not idle, so a tap during an animation is
        /// dropped and blocks other item taps for 0.2 s. When the unit is idle, the whip is thrown
        /// and the tray closes.
        /// </summary>
        private void OnWhipTapped()
        {
            if (!_powerupsIconLocker)
            {
                _powerupsIconLocker = true;
                Invoke("UnlockPowerupsIcons", 0.2f);
                if (SingletonBehaviour<Game>.Instance.ActiveUnit.Animator.IsIdle())
                {
                    SingletonBehaviour<Game>.Instance.ActiveUnit.PathFinder.ClearPath();
                    SingletonBehaviour<Game>.Instance.ActiveUnit.GetController()
                        .ThrowWhip();
                    Hide();
                }
            }
        }

        /// <summary>
        /// Same flow as TNT, but with the fire placeholder, a torch sound path and a filter that
        /// passes only wood tags.
        /// </summary>
        private void OnMatchesTapped()
        {
            if (!_powerupsIconLocker)
            {
                _powerupsIconLocker = true;
                Invoke("UnlockPowerupsIcons", 0.2f);
                SingletonBehaviour<Game>.Instance.ActiveUnit.PathFinder.ClearPath();
                TiledObjects.DestructiveTiledObject.PlacePossibles(
                    _matchController.PowerupsPlaceHolders, "FirePlaceHolder",
                    "Sfx/torch-matches",
                    tag => Tags.IsWood(tag), false);
            }
        }

        /// <summary>
        /// The superpil takes effect at once rather than showing spots, so its button is consumed
        /// in the same tap.
        /// </summary>
        private void OnSuperpilTapped()
        {
            if (!_powerupsIconLocker)
            {
                _powerupsIconLocker = true;
                Invoke("UnlockPowerupsIcons", 0.2f);
                SingletonBehaviour<Game>.Instance.ActiveUnit.PathFinder.ClearPath();
                SingletonBehaviour<Game>.Instance.ActiveUnit.GetController().ConsumeSuperpil();
                Consume("SuperpilPowerUp");
            }
        }

        /// <summary>
        /// Removes an item button by name after use, then closes the tray.
        /// </summary>
        public void Consume(string powerupName)
        {
            RemoveButton(powerupName);
            Hide();
        }

        /// <summary>
        /// Only highlights trampoline spots around the unit; the tray stays open.
        /// </summary>
        private void OnTrampolineTapped()
        {
            if (!_powerupsIconLocker)
            {
                _powerupsIconLocker = true;
                Invoke("UnlockPowerupsIcons", 0.2f);
                if (SingletonBehaviour<Game>.Instance.ActiveUnit.Animator.IsIdle())
                {
                    SingletonBehaviour<Game>.Instance.ActiveUnit.PathFinder.ClearPath();
                    TiledObjects.Trampoline.HighlightPossibles(
                        SingletonBehaviour<Game>.Instance.ActiveUnit.transform,
                        _matchController.PowerupsPlaceHolders);
                }
            }
        }

        /// <summary>
        /// Climb, and jump below, try a transition on the unit and close the tray, and only when
        /// the unit is idle.
        /// </summary>
        private void OnClimbTapped()
        {
            if (!_powerupsIconLocker)
            {
                _powerupsIconLocker = true;
                Invoke("UnlockPowerupsIcons", 0.2f);
                if (SingletonBehaviour<Game>.Instance.ActiveUnit.Animator.IsIdle())
                {
                    SingletonBehaviour<Game>.Instance.ActiveUnit.PathFinder.ClearPath();
                    TiledObjects.MovingObjects.UnitClimb.TransitionTry(SingletonBehaviour<Game>.Instance.ActiveUnit);
                    Hide();
                }
            }
        }

        private void OnJumpTapped()
        {
            if (!_powerupsIconLocker)
            {
                _powerupsIconLocker = true;
                Invoke("UnlockPowerupsIcons", 0.2f);
                if (SingletonBehaviour<Game>.Instance.ActiveUnit.Animator.IsIdle())
                {
                    SingletonBehaviour<Game>.Instance.ActiveUnit.PathFinder.ClearPath();
                    TiledObjects.MovingObjects.UnitJumpSide.TransitionTry(SingletonBehaviour<Game>.Instance.ActiveUnit);
                    Hide();
                }
            }
        }

        public void EnableButtonCollider(bool value)
        {
            _powerupsButton.transform.EnableCollider(value);
        }

        public Transform PowerupsButtonTransform
        {
            get { return _powerupsButton.transform; }
        }

        /// <summary>
        /// Resets to an empty lambda rather than null, so OnPowerUpsButtonTapped can raise the
        /// event without a check.
        /// </summary>
        public void ClearOnPowerupsTappedSubscribers()
        {
            OnPowerupsTapped = () => { };
        }

        /// <summary>
        /// Toggles only when a unit is active, generically idle and not busy, has moves left this
        /// turn (MadeMoves below TurnMoves), and no toggle tap happened in the last 0.2 s.
        /// Subscribers are notified after the toggle, so they see the new state.
        /// </summary>
        private void OnPowerUpsButtonTapped()
        {
            if (SingletonBehaviour<Game>.Instance.ActiveUnit != null
                && SingletonBehaviour<Game>.Instance.ActiveUnit.Animator.IsIdleGeneric()
                && !SingletonBehaviour<Game>.Instance.ActiveUnit.GetController().Busy
                && SingletonBehaviour<Game>.Instance.ActiveUnit.MadeMoves <
                SingletonBehaviour<Game>.Instance.ActiveUnit.TurnMoves && !_powerupsButtonLocker)
            {
                _powerupsButtonLocker = true;
                Toggle();
                OnPowerupsTapped();
                Invoke("Unlock", 0.2f);
            }
        }

        void Unlock()
        {
            _powerupsButtonLocker = false;
        }

        /// <summary>
        /// Lowers the camera-follow offset by 0.7 on every call; Hide adds it back only when
        /// _visible was true, so a Show followed by a Hide leaves it unchanged.
        /// </summary>
        public void Show()
        {
            _visible = true;
            SingletonBehaviour<Game>.Instance.ActiveUnit.PathFinder.ClearPath();
            _wrapper.transform.position =
                _powerupsButton.transform.position + Vector3.right * 0.3f;

            _wrapper.WrapContent();
            _wrapper.SortBasedOnScrollMovement();

            Ghost.alpha = 1f;
            CameraFollow.Current.Offset.y -= 0.7f;
        }

        public void Hide()
        {
            // The check keeps repeated Hide calls from raising the offset again; placeholders
            // marked by item taps are cleared below.
            if (_visible)
                CameraFollow.Current.Offset.y += 0.7f;
            _visible = false;
            
            _matchController.ClearPowerUpPlaceHolders();

            Ghost.alpha = 0f;
        }

        public bool Locked { get; set; }

        /// <summary>
        /// Flips based on _visible, not the GameObject state, and goes through Visible, so it does
        /// nothing while Locked.
        /// </summary>
        public void Toggle()
        {
            Visible = !_visible;
        }
        
        public bool IsOpen
        {
            get { return _visible; }
        }
    }
}
