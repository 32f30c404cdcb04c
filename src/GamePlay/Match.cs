/*
 * Runs a two-player, turn-based match, either online against a peer in a network group or offline
 * against a bot, and draws the active unit's path. Init picks the mode from whether a group
 * address is given. Online, once the group reports two users, Update creates the players.
 * DelayedInitialize wires each unit's move events and, when both units exist, starts the first
 * turn through OnNextTurn. A turn passes through SwitchTurn and OnNextTurn once both the local and
 * the remote done flags are set, with "nextTurn", "tick" and "endTurn" messages keeping the peers
 * in step. EndMatch stops all coroutines and, after a delay, submits the result; DeInit unhooks
 * events and destroys the units.
 */
using Common;
using System;
using System.Collections.Generic;
using LeopotamGroup.Network;
using UI.BattleScene;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Universal.Common;
using Universal.Patterns;
using TiledObjects;
using TiledObjects.MovingObjects;
using TiledObjects.Props;
using BattleScene;
using LevelBuilder;
using Universal.Analytics;
using LeopotamGroup.FX;

namespace GamePlay
{
  /// <summary>
  /// Survives scene loads because OnAwake marks it DontDestroyOnLoad; the units it spawns are
  /// parented under its transform.
  /// </summary>
  public class Match : SingletonBehaviour<Match>
  {
    /// <summary>
    /// The value is cast to int for SubmitMatchResult. Only WIN is checked by name, so LOSE and
    /// RETREAT both get the losing sound, animations and analytics label.
    /// </summary>
    public enum MatchStatusEnum
    {
      WIN = 1,
      LOSE = -1,
      RETREAT = -2
    }
    /// <summary>
    /// The side given to Init picks the spawn points and who moves first: only INITIATOR_SIDE
    /// starts with the turn.
    /// </summary>
    public const int INITIATOR_SIDE = 0;
    public const int ENEMY_SIDE = 1;

    public event Action OnTurnSwitched;
    AudioClip _winClip;
    AudioClip _loseClip;
    /// <summary>
    /// Holds the match start timestamp from Time.realtimeSinceStartup until UpdateElapsedTime turns
    /// it into a duration.
    /// </summary>
    float _elapsedSeconds;
    /// <summary>
    /// Both timer loops run while _tickCounts &lt;= 15, so a full turn gets 16 one-second ticks
    /// (counts 1 to 16) before it stops.
    /// </summary>
    private int _turnInterval = 15;
    
    MatchInfo _matchInfo;
    Clock _clock;
    Unit _localPlayer;
    Unit _enemyPlayer;
    Coroutine _timerCoroutine;
    int _side;
    /// <summary>
    /// Flipped by OnNextTurn. DelayedInitialize flips it once beforehand, so the first OnNextTurn
    /// restores the value Init set.
    /// </summary>
    public bool _localPlayerTurn;
    string _opponentName;
    MatchController _matchController;
    bool _matchInitiated;
    string _matchGroupAddress;
    bool _isMatchAvailable;
    int _collectedPieceIndex;
    /// <summary>
    /// Both done flags are cleared by SwitchTurn. In online play a turn only passes when the local
    /// side has finished and the peer has confirmed with "endTurn".
    /// </summary>
    bool _remoteClientDone;
    bool _localClientDone;
    bool _matchPlayersSpawned;
    /// <summary>
    /// Set by Init in bot mode or by the group user-count reply. Update reads it and spawns the
    /// players once a playable scene with a map is loaded.
    /// </summary>
    bool _createMatchPlayersNeeded;
    int _tickCounts;
    public MatchInfo NextMatchInfo { get { return _matchInfo; } }
    public string OpponentName { get { return _opponentName; } }
    public bool IsNextMatchAvailable { get { return _isMatchAvailable; } }
    public Unit LocalPlayer { get { return _localPlayer; } }
    public Unit EnemyPlayer { get { return _enemyPlayer; } }
    /// <summary>
    /// Reads the raw field, unlike LocalPlayerTurn, which also answers true in Offline mode.
    /// </summary>
    public Unit CurrentTurnUnit { get { return _localPlayerTurn ? _localPlayer : _enemyPlayer; } }
    public float ElapsedSeconds { get { return _elapsedSeconds; } }
    public string MatchGroupAddress { get { return _matchGroupAddress; } }
    public bool LocalPlayerTurn {
		get { return _localPlayerTurn || Game.PlayMode == Game.Mode.Offline; }
	}
    public bool IsInitiator
    {
      get
      {
        return _side == INITIATOR_SIDE;
      }
    }

    protected override void OnAwake()
    {
      DontDestroyOnLoad(gameObject);
      _winClip = Resources.Load<AudioClip>("Sfx/win");
      _loseClip = Resources.Load<AudioClip>("Sfx/lose");
    }

    /// <summary>
    /// A null groupAddress means a bot fight. Online play subscribes to the group events and joins
    /// the group, and the players are created later from the user-count check. Bot mode only needs
    /// the disconnect handler and spawns on the next eligible Update.
    /// </summary>
    public void Init(int side, string groupAddress, string opponentName, MatchInfo matchInfo)
    {
      _matchPlayersSpawned = false;
      _createMatchPlayersNeeded = false;
      _matchGroupAddress = groupAddress;
      _side = side;
      _opponentName = opponentName;
      _matchInfo = matchInfo;
      _isMatchAvailable = true;

      if (_matchGroupAddress != null)
      {
        GoogleAnalyticsV4Extensions.LogEvent("Match", "Match Start", "Real PVP");

        //instantiate network players.
        Game.PlayMode = Game.Mode.Online;
        
        AddMatchEvents();
        // A join error is logged and the connection is dropped; a successful join is handled in
        // OnJoinedGroup.
        NetworkManager.Instance.JoinToGroup(_matchGroupAddress, (err, data) =>
        {
          if (err != null)
          {
            Debug.LogError(err);
            NetworkManager.Instance.Disconnect();
          }
        });
      }
      else
      {
        GoogleAnalyticsV4Extensions.LogEvent("Match", "Match Start", "Bot");

        //instantiate bot.
        Game.PlayMode = Game.Mode.BotFight;

        _createMatchPlayersNeeded = true;
        NetworkManager.Instance.OnNetworkDisconnectedEvent += OnLostConnection;
      }

      _localPlayerTurn = _side == INITIATOR_SIDE;
      _matchInitiated = true;
    }

    /// <summary>
    /// While the match is still live, the lost connection counts as a loss ending after 3 seconds,
    /// and the units under this transform are destroyed. DeInit runs in either case.
    /// </summary>
    void OnLostConnection(string reason)
    {
      if (_isMatchAvailable)
      {
        EndMatch(MatchStatusEnum.LOSE, null, 3);

        NGUITools.DestroyChildren(transform);
      }
      DeInit();
      
    }

    /// <summary>
    /// Each subscription here has a matching removal in RemoveMatchEvents. Only online mode calls
    /// this method.
    /// </summary>
    void AddMatchEvents()
    {
      if (NetworkManager.IsInstanceCreated())
      {
        NetworkManager.Instance.OnJoinedGroupEvent += OnJoinedGroup;
        NetworkManager.Instance.OnLeaveGroupEvent += OnLeftGroup;
        NetworkManager.Instance.OnCreateNetworkObjectEvent += OnNetworkObjectCreated;
        NetworkManager.Instance.Subscribe("nextTurn", OnNextTurn);
        NetworkManager.Instance.Subscribe("tick", OnTick);
        NetworkManager.Instance.Subscribe("endTurn", EndOfTurn);
        NetworkManager.Instance.OnNetworkDisconnectedEvent += OnLostConnection;
      }
      else
      {
        Debug.LogError("Can't aadd match events as network manager is still null.");
      }
    }

    /// <summary>
    /// Message handlers are removed only when a group address exists, matching Init. The disconnect
    /// handler is removed in both modes because bot mode also adds it.
    /// </summary>
    void RemoveMatchEvents()
    {
      if (_matchGroupAddress != null && NetworkManager.IsInstanceCreated())
      {
        NetworkManager.Instance.OnJoinedGroupEvent -= OnJoinedGroup;
        NetworkManager.Instance.OnLeaveGroupEvent -= OnLeftGroup;
        NetworkManager.Instance.OnCreateNetworkObjectEvent -= OnNetworkObjectCreated;
        NetworkManager.Instance.Unsubscribe("nextTurn", OnNextTurn);
        NetworkManager.Instance.Unsubscribe("tick", OnTick);
        NetworkManager.Instance.Unsubscribe("endTurn", EndOfTurn);

      }
      if (NetworkManager.IsInstanceCreated())
      {
        NetworkManager.Instance.OnNetworkDisconnectedEvent -= OnLostConnection;
      }

    }

    /// <summary>
    /// The peer sends "tick" once per second during its turn. The local clock only advances on the
    /// opponent's turn, because on the local turn StartTimer ticks it. The counter grows either way
    /// and feeds IsHaveTime.
    /// </summary>
    void OnTick(string error, string data)
    {
      _tickCounts++;
      if (!_localPlayerTurn)
      {
        _clock.Tick();
      }
    }

    /// <summary>
    /// Clears effects, flags, event hooks and both units. Once _matchInitiated is false, SwitchTurn
    /// no longer changes turns.
    /// </summary>
    public void DeInit()
    {
      // remove all going on effects on current match.
      DestructiveTiledObject.Clear();
      _matchInitiated = false;
      _isMatchAvailable = false;
      _matchPlayersSpawned = false;
      // cleanup match events.
      RemoveMatchEvents();
      // remove match players.
      RemoveMatchPlayers();      
    }

    protected override void OnDestruct()
    {      
      DeInit();
    }

    /// <summary>
    /// Flips the turn and sets up the camera, power-up bar, move counters and timer for the new
    /// side. It is reached from SwitchTurn, from the peer's "nextTurn" message, and once from
    /// DelayedInitialize. If either unit is missing it only stops the coroutines and leaves the
    /// turn unchanged.
    /// </summary>
    void OnNextTurn(string error, string data)
    {
      if (_localPlayer == null || _enemyPlayer == null)
      {
        // end match events.
        StopAllCoroutines();
        return;
      }


      _localPlayerTurn = !_localPlayerTurn;

      // updating the reference to active unit.
      var turnUnit = _localPlayer;
      if (!_localPlayerTurn)
      {
        turnUnit = _enemyPlayer;
      }

      PathViewer.Instance.ActiveUnit = turnUnit;
      Game.Instance.ActiveUnit = turnUnit;
      // The camera follows the unit whose turn it is, and the player can only pan it on their own
      // turn.
      CameraFollow.Current.LockPanning = !_localPlayerTurn;
      CameraFollow.Current.trackedObject = turnUnit.transform;
      CameraFollow.Current.ResetOffset();

      // UI powerups.
      var powerUpBar = PowerUpsBar.Instance();
      if (powerUpBar != null)
      {
        if (_localPlayerTurn)
        {
          powerUpBar.Visible = false;
          powerUpBar.Locked = false;
          powerUpBar.SetButtonVisible(true);
        }
        else
        {
          powerUpBar.Visible = false;
          powerUpBar.SetButtonVisible(false);
        }        
      }
      


      _tickCounts =0;

      _localPlayer.ResetMoves();
      _enemyPlayer.ResetMoves();

      // UI timer.
      _clock.Reset();
      // Stops the previous turn's timer and any WaitPlayerToFinish before a new timer starts. On
      // an online opponent turn no timer runs here; the peer's ticks move the clock.
      StopAllCoroutines();
      if (_localPlayerTurn)
      {
        _timerCoroutine = StartCoroutine(StartTimer());
      }
      else
      {
        // On a bot turn a local timer drives the clock display, and the bot controller is asked to
        // pick its moves.
        if (Game.PlayMode == Game.Mode.BotFight)
        {
          _timerCoroutine = StartCoroutine(StartFakeTimer());
          _enemyPlayer.GetController().Decide();
        }
          
      }

      if (this.OnTurnSwitched != null)
        OnTurnSwitched();
    }

    /// <summary>
    /// Only the side whose turn it is tells the peer ("nextTurn") and flips locally. In online mode
    /// the other side does nothing and waits for that message. In bot mode both sides flip locally.
    /// </summary>
    public void SwitchTurn()
    {
      _localClientDone = false;
      _remoteClientDone = false;

      PathViewer.Instance.RemoveBalls();

      // hide local power up and spell button.
      if (PowerUpsBar.IsInstanceCreated())
      {
        PowerUpsBar.Instance().Hide();
      }
     
      _localPlayer.GetController().MatchController.ClearPowerUpPlaceHolders();

      // change turn.
      if (_matchInitiated)
      {
        if (_localPlayerTurn)
        {
          if (NetworkManager.IsInstanceCreated() && Game.PlayMode == Game.Mode.Online)
          {
            NetworkManager.Instance.SendToGroup(_matchGroupAddress, "nextTurn", "{}");
          }

          OnNextTurn(null, null);
        }
        else if (Game.PlayMode == Game.Mode.BotFight)
        {
          OnNextTurn(null, null);
        }
      }
    }

    public bool IsGoalReached { get; private set; }
    public int CollectedPieceIndex { get { return _collectedPieceIndex; } }

    /// <summary>
    /// Turns the start timestamp into a duration, e.g. start 100.0 and now 160.5 give 60.5 seconds.
    /// </summary>
    void UpdateElapsedTime()
    {
      _elapsedSeconds = Time.realtimeSinceStartup - _elapsedSeconds;
    }

    public bool RemoteClientDone { get { return _remoteClientDone; } }      
    /// <summary>
    /// Handles the peer's "endTurn", and in bot mode is also called directly. It marks the remote
    /// side done, then waits for the unit whose turn it is to stop moving.
    /// </summary>
    void EndOfTurn(string error, string data)
    {
      if (_isMatchAvailable)
      {
        _remoteClientDone = true;
        StartCoroutine(WaitPlayerToFinish(_localPlayerTurn));
      }
    }

    /// <summary>
    /// Polls once per second until the unit has no path, is idle, is off any flying platform and is
    /// not busy. In bot mode it then switches the turn. Online, on the peer's turn, it echoes
    /// "endTurn" back, so the mover learns this client has also seen its unit stop.
    /// </summary>
    System.Collections.IEnumerator WaitPlayerToFinish(bool isLocal)
    {
      var player = isLocal ? _localPlayer : _enemyPlayer;
      while (player.PathFinder.Path != null
        || !player.Animator.IsIdleGeneric()
        || player.GetController().IsOnFlyingPlatform || player.GetController().Busy)
      {
        yield return SingletonBehaviour<Globals>.Instance.OneSecWaiter;
      }

      if (Game.PlayMode == Game.Mode.BotFight)
      {
        SwitchTurn();
      }
      else if (!isLocal)
      {
        if (Game.PlayMode == Game.Mode.Online)
        {
          SendEndTurnToPeer();
        }
      }
      else if (_remoteClientDone && _localPlayerTurn && !_localClientDone)
      {
        // Stops StartTimer, so the turn is switched once here and not again when that coroutine
        // ends.
        StopAllCoroutines();

        SwitchTurn();
      }
    }

    /// <summary>
    /// Runs on each unit's OnMovesMadeAction and only acts once the unit has used all of its
    /// TurnMoves. When the opponent or bot finishes, the remote side is marked done: online this
    /// sends "endTurn", offline it calls EndOfTurn directly. When the local player finishes, the
    /// local side is marked done, and only bot mode moves on right away; online, StartTimer's loop
    /// ends because no moves are left.
    /// </summary>
    void OnPlayerDoneMoves()
    {
      if (!_localPlayerTurn) // remote player move.
      {
        if (_enemyPlayer.MadeMoves >= _enemyPlayer.TurnMoves) // if remote player finished.
        {
          _remoteClientDone = true;
          if (Game.PlayMode == Game.Mode.Online)
          {
            SendEndTurnToPeer();
          }
          else
          {
            EndOfTurn(null, null);
          }
        }
      }
      else // local player move.
      {
        if (_localPlayer.MadeMoves >= _localPlayer.TurnMoves)
        {
          _localClientDone = true;

          if (Game.PlayMode == Game.Mode.BotFight)
          {
            EndOfTurn(null, null);
          }
        }
      }
    }

    void SendEndTurnToPeer()
    {
      NetworkManager.Instance.SendToGroup(_matchGroupAddress, "endTurn", "{}");
    }

    /// <summary>
    /// Called for each object created in the group. An owned object becomes the local unit and any
    /// other becomes the enemy unit, using the object's network ID. The spawn points come from the
    /// map by side. With no map loaded it logs the scene name and spawns nothing.
    /// </summary>
    void OnNetworkObjectCreated(bool isOwner, NetworkMessage data)
    {
      Debug.Log("on create network object...");
      GameObject spawnPoint = null;
      LevelBuilder.Map.GetInstance();
      if (Map.Instance == null)
      {
        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
        Debug.Log("map is null inside : " + scene);
        return;
      }

      if (isOwner)
      {
        spawnPoint = Map.Instance.GetSpawnPointForLocalPlayer(_side);
        _localPlayer = Unit.InstantiateMatchUnit(spawnPoint.transform, "LocalPlayer", data.ID.Value, _matchInfo.localColor, _matchGroupAddress, true);
        _localPlayer.transform.parent = transform;

        StartCoroutine(DelayedInitialize(_localPlayer));
      }
      else
      {
        spawnPoint = Map.Instance.GetSpawnPointForEnemyPlayer(_side);
        _enemyPlayer = Unit.InstantiateMatchUnit(spawnPoint.transform, "EnemyPlayer", data.ID.Value, _matchInfo.remoteColor, _matchGroupAddress, false);
        _enemyPlayer.transform.parent = transform;

        StartCoroutine(DelayedInitialize(_enemyPlayer));
      }
    }

    /// <summary>
    /// Spawns the local unit, waits one second, then spawns the bot with the level and unit from
    /// the match info. The local unit's DelayedInitialize runs first, while Ready is still false,
    /// so only the bot's call starts the first turn.
    /// </summary>
    System.Collections.IEnumerator InstantiatePlayerWithBot()
    {
      GameObject spawnPoint = Map.Instance.GetSpawnPointForLocalPlayer(_side);
      _localPlayer = Unit.InstantiateOfflineUnit(spawnPoint.transform, "LocalPlayer", _matchInfo.localColor, PlayerProfile.Current.ActiveUnit);
      _localPlayer.transform.parent = transform;

      StartCoroutine(DelayedInitialize(_localPlayer));

      yield return SingletonBehaviour<Globals>.Instance.OneSecWaiter;

      spawnPoint = Map.Instance.GetSpawnPointForEnemyPlayer(_side);
      _enemyPlayer = Unit.InstantiateBotUnit(spawnPoint.transform, "EnemyPlayer", _matchInfo.remoteColor, _matchInfo.botLevel, _matchInfo.botUnit);
      _enemyPlayer.transform.parent = transform;

      PathViewer.Instance.ActiveUnit = _localPlayer;
      StartCoroutine(DelayedInitialize(_enemyPlayer));
    }

    public bool Ready
    {
      get
      {
        return _localPlayer != null && _enemyPlayer != null;
      }
    }

    /// <summary>
    /// Waits one frame, then hooks camera and move-complete events. When both units exist, it hands
    /// out treasures only on the side that moves first. It takes the clock from the local
    /// controller, records the start time and pre-flips the turn. Example: the initiator's true
    /// becomes false, and OnNextTurn flips it back to true and starts StartTimer.
    /// </summary>
    System.Collections.IEnumerator DelayedInitialize(Unit unit)
    {
      yield return SingletonBehaviour<Globals>.Instance.NextFrameWaiter;
      unit.GetController().OnMovementStarted += CameraFollow.Current.OnUnitMovementStarted;
      unit.GetController().OnMovesMadeAction += OnPlayerDoneMoves;

      if (Ready)
      {
        if (LocalPlayerTurn) {
			_localPlayer.GetController().MatchController.DistributeTreasures ();
		}

        _clock = _localPlayer.GetController().MatchController.UIController.TimeClock;
        _elapsedSeconds = Time.realtimeSinceStartup;
        _localPlayerTurn = !_localPlayerTurn;
        OnNextTurn(null, null);
      }
    }

    /// <summary>
    /// Each join event asks the server again how many users the group has, so the second player's
    /// arrival triggers spawning.
    /// </summary>
    void OnJoinedGroup(string userLogin, string groupAddress)
    {
      RequestMatchUsersCount();
    }

    /// <summary>
    /// A player leaving a live match ends it as a loss for this client.
    /// </summary>
    void OnLeftGroup(string userLogin, string groupAddress)
    {
      if (_isMatchAvailable)
        EndMatch(MatchStatusEnum.LOSE, null, 3);
    }

    /// <summary>
    /// Clears _isMatchAvailable first, so a later disconnect or group leave does not end the match
    /// again. On a win the enemy plays its lose animation. Otherwise each unit that is idle plays
    /// win or lose, and the camera locks onto the local unit.
    /// </summary>
    public void EndMatch(MatchStatusEnum matchResult, Artefact artefact, float afterSeconds = 3)
    {
      _isMatchAvailable = false;

      if (_enemyPlayer != null)
      {
        if (matchResult == MatchStatusEnum.WIN)
        {
          _enemyPlayer.Animator.Lose();
        }
        else
        {
          if (_enemyPlayer.Animator.IsIdle())
            _enemyPlayer.Animator.Win();

          if (_localPlayer != null && _localPlayer.Animator.IsIdle())
          {
            _localPlayer.Animator.Lose();
            CameraFollow.Current.LockPanning = true;
            CameraFollow.Current.trackedObject = _localPlayer.CachedTransform;
            CameraFollow.Current.ResetOffset();
          }
        }
      }

      if (_timerCoroutine != null)
        StopCoroutine(_timerCoroutine);
      // Stops every running coroutine, including timers and waits. EndMatchDelayed is started
      // afterwards, so it is not cancelled.
      StopAllCoroutines();

      StartCoroutine(EndMatchDelayed(matchResult, artefact, afterSeconds));

    }

    void PlayEndMatchSound(bool isWinner)
    {
      // sfx.
      SoundManager.Instance.StopMusic();
      if (isWinner)
        SoundManager.Instance.PlayFX(_winClip, true);
      else
        SoundManager.Instance.PlayFX(_loseClip,  true);
    }

    /// <summary>
    /// Plays the end sound at once. After the delay it records any won artefact piece, submits the
    /// result code with the match duration, unhooks the units and shows the end screen. After an
    /// online win it leaves the group.
    /// </summary>
    System.Collections.IEnumerator EndMatchDelayed(MatchStatusEnum matchResult, Artefact artefact, float afterSeconds)
    {
      PlayEndMatchSound( matchResult == MatchStatusEnum.WIN );

      yield return new WaitForSeconds(afterSeconds);
      _matchPlayersSpawned = false;
      if (artefact != null)
      {
        UnitNetworkController.AddPiece(artefact.ArtefactDataItem.ID_INT, artefact.PieceIndex, artefact.PieceDataItem.ID_INT,
         (err, data) =>
         {
           if (!string.IsNullOrEmpty(err))
             Debug.LogError(err);
         });
      }

      UpdateElapsedTime();
      UnitNetworkController.SubmitMatchResult((int)matchResult, _elapsedSeconds);

      RemoveMatchNetworkObjects();

      if (_matchController != null)
      {
        _matchController.StopAllCoroutines();
        _matchController.UIController.EndMatch(matchResult == MatchStatusEnum.WIN, ElapsedSeconds);
      }

      GoogleAnalyticsV4Extensions.LogEvent("Match", matchResult == MatchStatusEnum.WIN ? "Win" : "Lose", "N/A");

      if (matchResult == MatchStatusEnum.WIN && Game.PlayMode == Game.Mode.Online)
        NetworkManager.Instance.LeaveGroup(SingletonBehaviour<Match>.Instance.MatchGroupAddress);
    }

    /// <summary>
    /// Treats the reply as an integer count. With two or more users and no players spawned yet, it
    /// flags creation for Update.
    /// </summary>
    void RequestMatchUsersCount()
    {
      NetworkManager.Instance.GetGroupUserCount(_matchGroupAddress, (err, userCountData) =>
      {
        if (!string.IsNullOrEmpty(err))
        {
          Debug.LogError(err);
          return;
        }

        var userCount = int.Parse(userCountData);
        if (userCount >= 2 && !_matchPlayersSpawned)
        {          
          _createMatchPlayersNeeded = true;
        }
      });
    }

    /// <summary>
    /// Delays spawning while the Matching or Tutorial scene is active or no map exists. The start
    /// time is reset here, so the duration counts from the level being ready.
    /// </summary>
    void Update()
    {
      if (_createMatchPlayersNeeded)
      {
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Matching")
          return;
        if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Tutorial" || LevelBuilder.Map.Instance == null)
          return;

        _elapsedSeconds = Time.realtimeSinceStartup;
        _createMatchPlayersNeeded = false;

        _matchController = FindObjectOfType<MatchController>();
        CreateMatchPlayers();
      }
    }

    public int TurnInterval
    {
      get
      {
        return _turnInterval;
      }
    }

    /// <summary>
    /// Drives the clock on the bot's turn for up to 16 ticks, or until the bot has used all its
    /// moves. It does not end the turn; the bot's move events do.
    /// </summary>
    System.Collections.IEnumerator StartFakeTimer()
    {
      _tickCounts = 0;

      while (_tickCounts <= _turnInterval && _enemyPlayer.MadeMoves < _enemyPlayer.TurnMoves)
      {
        yield return SingletonBehaviour<Globals>.Instance.OneSecWaiter;
        _clock.Tick();
        _tickCounts++;
      }
    }

    /// <summary>
    /// Runs the local turn in three phases. First it ticks up to 16 seconds, or until all moves are
    /// used, broadcasting "tick" online. Then it waits while the controller asks for more time.
    /// Finally it marks the local side done and, online, sends "endTurn" and waits for the peer's
    /// reply before a two-second pause and SwitchTurn.
    /// </summary>
    System.Collections.IEnumerator StartTimer()
    {
      _tickCounts = 0;

      while (_tickCounts <= _turnInterval && _localPlayer.MadeMoves < _localPlayer.TurnMoves)
      {
        yield return SingletonBehaviour<Globals>.Instance.OneSecWaiter;

        _clock.Tick();
        _tickCounts++;

        if (Game.PlayMode == Game.Mode.Online)
        {
          NetworkManager.Instance.SendToGroup(_matchGroupAddress, "tick", "{}");
        }
      }

      while (_localPlayer.GetController().NeedMoreTime)
      {
        yield return SingletonBehaviour<Globals>.Instance.OneSecWaiter;
      }

      _localClientDone = true;
      if (Game.PlayMode == Game.Mode.Online)
      {
        SendEndTurnToPeer();

        while (!_remoteClientDone)
        {
          yield return SingletonBehaviour<Globals>.Instance.OneSecWaiter;
        }
      }

      yield return SingletonBehaviour<Globals>.Instance.OneSecWaiter;
      yield return SingletonBehaviour<Globals>.Instance.OneSecWaiter;

      SwitchTurn();
    }

    /// <summary>
    /// True while the peer has not confirmed the turn's end, or the enemy unit still has a path, is
    /// on a flying platform or is not in the Idle state.
    /// </summary>
    bool NeedToWaitRemote
    {
      get
      {
        return
              !_remoteClientDone
              || _enemyPlayer.PathFinder.Path != null
              || _enemyPlayer.GetController().IsOnFlyingPlatform
              || _enemyPlayer.Fsm.CurrentState.StateID != MovingObject.States.Idle;
      }
    }

    /// <summary>
    /// With an interval of 15, this is true for tick counts 0 through 14.
    /// </summary>
    public bool IsHaveTime() {
      return _tickCounts < _turnInterval;
    }

    /// <summary>
    /// Sets the spawned flag first, so later user-count replies do not spawn again. Online, it only
    /// asks the server for a group object; the units appear in OnNetworkObjectCreated.
    /// </summary>
    void CreateMatchPlayers()
    {
      _matchPlayersSpawned = true;
      if (Game.PlayMode == Game.Mode.BotFight)
      {
        StartCoroutine(InstantiatePlayerWithBot());
      }
      else
      {
        NetworkManager.Instance.CreateGroupObject(_matchGroupAddress, "{}");
      }
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so the network ID can still be read on
    /// the next line. Both units' event handlers are removed so a destroyed unit no longer calls
    /// back into the match.
    /// </summary>
    void RemoveMatchNetworkObjects()
    {
      if (_localPlayer != null && _localPlayer.GetController() != null)
      {
        if (NetworkManager.IsInstanceCreated() && _localPlayer.NetworkController != null)
        {
          Destroy(_localPlayer.GetComponent<NetworkObject>());
          NetworkManager.Instance.RemoveGroupObject(_matchGroupAddress, _localPlayer.NetworkController.NetworkObject.ID);
        }
        _localPlayer.GetController().OnMovesMadeAction -= OnPlayerDoneMoves;
        _localPlayer.GetController().OnMovementStarted -= CameraFollow.Current.OnUnitMovementStarted;
      }

      if (_enemyPlayer != null && _enemyPlayer.GetController() != null)
      {
        _enemyPlayer.GetController().OnMovesMadeAction -= OnPlayerDoneMoves;
        _enemyPlayer.GetController().OnMovementStarted -= CameraFollow.Current.OnUnitMovementStarted;
      }
    }

  /// <summary>
  /// Unhooks the units before destroying them and nulls both fields, which makes Ready false again.
  /// </summary>
  void RemoveMatchPlayers()
    {
      RemoveMatchNetworkObjects();

      if (_localPlayer != null)
      {
        Destroy(_localPlayer.gameObject);
        _localPlayer = null;
      }

      if (_enemyPlayer != null)
      {
        Destroy(_enemyPlayer.gameObject);
        _enemyPlayer = null;
      }
    }

    /// <summary>
    /// When the app loses focus, analytics logs the minimise in level scenes. In the Matching
    /// scene, before both units exist, the pending group is left.
    /// </summary>
    void OnApplicationFocus(bool focusStatus) {
      if (!focusStatus)
      {
        if (Scenes.IsCurrentSceneALevel())
        {
          GoogleAnalyticsV4Extensions.LogEvent("Match", "Minimize App", string.Empty);
        }
        if (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "Matching" && !SingletonBehaviour<Match>.Instance.Ready && !string.IsNullOrEmpty(SingletonBehaviour<Match>.Instance.MatchGroupAddress))
        {
          NetworkManager.Instance.LeaveGroup(SingletonBehaviour<Match>.Instance.MatchGroupAddress);
        }
      }
    }

  }

}


/// <summary>
/// Shows the active unit's remaining path as balls: green for points the unit can still reach this
/// turn, red for points beyond.
/// </summary>
public class PathViewer : SingletonBehaviour<PathViewer>
{
  /// <summary>
  /// Match sets this at the start of each turn and when the bot match spawns.
  /// </summary>
  public TiledObjects.MovingObjects.Unit ActiveUnit;
  public List<GameObject> Balls = new List<GameObject>();

  protected override void OnAwake()
  {
    CachedTransform.Reset(true, true);
  }

  /// <summary>
  /// Every ball is parented to this transform by AddPathBall, so destroying the children removes
  /// them all.
  /// </summary>
  public void RemoveBalls()
  {
     Balls.Clear();
     NGUITools.DestroyChildren(CachedTransform);
  }

  /// <summary>
  /// Starts from the unit's NextPointIndex and returns true only if at least one ball was placed. A
  /// point past the move limit still shows green when it shares a stairs object with the previous
  /// node and steps-1 &lt; allowedSteps. Example: 3 TurnMoves and 1 MadeMove give 2 allowed steps,
  /// so steps 0 and 1 are green. Step 2 on the same stairs is green (1 &lt; 2), but step 3 is red
  /// (2 &lt; 2 is false).
  /// </summary>
  public bool PopulateViewer()
  {
    RemoveBalls();
    if (ActiveUnit == null)
    {
      Debug.Log("Null active unit...");
      return false;
    }

    if (ActiveUnit.PathFinder.Path == null)
    {
      Debug.Log("Null path finder of active unit...");
      return false;
    }

    ActiveUnit.GetController().CalculateFirstTarget();
    int allowedSteps = ActiveUnit.TurnMoves - ActiveUnit.MadeMoves;
    var steps = 0;
    var insideStairs = false;
    for (int i = ActiveUnit.NextPointIndex; i < ActiveUnit.PathFinder.Path.Length; i++)
    {
      // esure it is not a stairs platform.
      Vector3 pos = ActiveUnit.PathFinder.Path[i].Point;
      if (i > 0 && ActiveUnit.PathFinder.Path[i - 1].Node != null && ActiveUnit.PathFinder.Path[i].Node != null)
      {
        TiledObject stairs = ActiveUnit.PathFinder.Path[i-1].Node.GetStairs();
        if (stairs != null && stairs == ActiveUnit.PathFinder.Path[i].Node.GetStairs() && steps-1 < allowedSteps)
          insideStairs = true;
      }
      AddPathBall(pos, steps < allowedSteps || insideStairs);
      steps++;      
      insideStairs = false;
    }

    return Balls.Count > 0;
  }

  public void AddPathBall(Vector3 at, bool isGreen)
  {
    var ball = isGreen ? Common.Factory.CreateAssetAtPath<GameObject>("GreenBall") : Common.Factory.CreateAssetAtPath<GameObject>("RedBall");
    ball.transform.position = at;
    ball.transform.parent = transform;

    Balls.Add(ball);
  }

  /// <summary>
  /// Destroys the ball but keeps its list slot, so the indices of later balls stay the same.
  /// </summary>
  public void RemovePathBallAt(int i)
  {
    if (Balls != null && i >= 0 && i < Balls.Count && Balls[i] != null)
      Destroy(Balls[i]);
  }

}
