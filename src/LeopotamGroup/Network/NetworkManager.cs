/*
 * Keeps one WebSocket connection to a game server and turns it into request/reply calls and named
 * push events. Public send methods serialize a NetworkMessage, and when a callback is given they
 * tag it with an ID from PushCallback. Socket event handlers only parse incoming text and enqueue
 * it under a lock. Update, on the main thread, drains that queue and hands each message to the
 * callback whose ID it carries, or else to the handlers subscribed to its Command; it also pings
 * after two idle seconds. Close, error and Disconnect only record a reason, and the next Update
 * fails every pending callback with it and raises OnNetworkDisconnectedEvent. Account creation and
 * entry-point lookup use plain HTTP requests made before any socket exists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WebSocketSharp;
using Universal.Patterns;
using LeopotamGroup.Common;
using LeopotamGroup.Serialization;
using System;
using System.IO;

namespace LeopotamGroup.Network {
    sealed class NetworkManager : SingletonBehaviour<NetworkManager> {
	    /// <summary>
	    /// Initial capacity of the incoming queue; Queue grows past it, so it is not a limit.
	    /// </summary>
	    const int MessageQueueSize = 512;

	    /// <summary>
	    /// Error strings handed to callbacks and to OnNetworkDisconnectedEvent; DisconnectedError
	    /// is also the default Disconnect reason and the reply to sends made while not connected.
	    /// </summary>
	    public const string DisconnectedError = "network.not-connected";
	    public const string NoFreeRoomsOnServerError = "network.no-free-rooms";
	    public const string InvalidCredentialsError = "network.invalid-credentials";
	    public const string UnknownError = "network.unknown-error";
	    public const string InvalidClientError = "network.invalid-client";
	    public const string CantCreateAccountError = "network.cant-create-account";

	    /// <summary>
	    /// Replaced in OnAwake with the app name and version from BuildInfo, then sent as the
	    /// user-agent on HTTP requests and on the WebSocket.
	    /// </summary>
	    public string UserAgent = "Unity/1.0.0";
	    public string EntryPointAddress = "http://entry.example:5000";

        /// <summary>
        /// Filled by socket callbacks and drained by Update, so every access goes through a lock on
        /// this queue.
        /// </summary>
        readonly Queue<NetworkMessage> _inputMessages = new Queue<NetworkMessage>(MessageQueueSize);
	    /// <summary>
	    /// Pending replies keyed by message ID; -1 is reserved for the Connect callback, and
	    /// positive IDs come from PushCallback.
	    /// </summary>
	    readonly Dictionary<int, CallbackHandler> _callbacks = new Dictionary<int, CallbackHandler>();
	    /// <summary>
	    /// Push-event handlers keyed by command; a command is removed once its last handler
	    /// unsubscribes.
	    /// </summary>
	    readonly Dictionary<string, List<CallbackHandler>> _eventHandlers = new Dictionary<string, List<CallbackHandler>>();

	    WebSocket _ws;
	    int _packetID;
	    /// <summary>
	    /// Set by Disconnect and cleared by the next Update after it has failed the pending
	    /// callbacks; while it is set, further Disconnect calls are ignored.
	    /// </summary>
	    string _disconnectingReason;
	    /// <summary>
	    /// Login of the current connection, compared with object owners in OnNetworkObjectCreated;
	    /// null after Disconnect.
	    /// </summary>
	    string _login;
	    /// <summary>
	    /// Real-time deadline after which Update sends a keep-alive ping; every send pushes it
	    /// PingTimeout seconds ahead.
	    /// </summary>
	    float _nextPingTime;
	    const float PingTimeout = 2f;

        public event NetworkDisconnectedHandler OnNetworkDisconnectedEvent;
        public event Action<bool, NetworkMessage> OnCreateNetworkObjectEvent;
        public event Action<int> OnDestroyNetworkObjectEvent;
        public event NetworkClientConnectHandler OnLeaveGroupEvent;
        public event NetworkClientConnectHandler OnJoinedGroupEvent;
        public event NetworkClientMatchedHandler OnClientMatchedEvent;
        
        /// <summary>
        /// True while any request is still waiting for its reply callback, not when the input queue
        /// holds data.
        /// </summary>
        public bool HasMessages {
		    get {
			    return _callbacks.Count > 0;
		    }
	    }

	    public bool IsConnected {
		    get {
			    return _ws != null && _ws.ReadyState == WebSocketState.Open;
		    }
	    }

        void ResetPingTime() {
		    // Uses realtimeSinceStartup, so pausing or scaling game time does not delay pings.
		    _nextPingTime = Time.realtimeSinceStartup + PingTimeout;
	    }

	    protected override void OnAwake () {
		    // Survives scene loads, so the connection and subscriptions outlive the scene that
		    // created them.
		    DontDestroyOnLoad (gameObject);

		    UserAgent = string.Format ("{0}/{1}", BuildInfo.Instance.AppName, BuildInfo.Instance.AppVersion);

		    // Built-in push commands are routed to the typed events below; game code adds its own
		    // commands through Subscribe.
		    Subscribe ("_newObj", OnNetworkObjectCreated);
		    Subscribe ("_delObj", OnNetworkObjectRemoved);
		    Subscribe ("_join", OnJoinedGroup);
		    Subscribe ("_leave", OnLeaveGroup);
		    Subscribe ("_match", OnNetworkClientMatched);

		    NetworkMessage msg = new NetworkMessage { ID = 0x1, Command = "jit", Target = "tgt", Payload = "data" };
		    msg = JsonSerialization.Deserialize<NetworkMessage>(JsonSerialization.Serialize(msg));
	    }

	    protected override void OnDestruct() {
            _eventHandlers.Clear();
            Disconnect ();
		    // Called directly because no later frame will run it: it fails every pending callback
		    // with the disconnect reason and raises OnNetworkDisconnectedEvent before the object
		    // goes away.
		    Update ();
	    }

	    // ########################
	    // Public API
	    // ########################

        public void CreateAccount(string address, string customData = null, NetworkAccountCreateHandler cb = null) {
		    if (string.IsNullOrEmpty (address) && cb != null) {
			    cb ("Invalid address", null, null);
                return;
		    }
		    StartCoroutine (OnCreateAccount (address, customData, cb));
	    }

	    /// <summary>
	    /// Runs as a coroutine that yields until the GET completes, then reports through cb as
	    /// (error, first value, second value).
	    /// </summary>
	    IEnumerator OnCreateAccount(string address, string customData, NetworkAccountCreateHandler cb) {
            if (!string.IsNullOrEmpty(customData))
            {
                // customData is URL-escaped and appended as the data query parameter, which
                // expects an address without a query string.
                address = address + "?data=" + WWW.EscapeURL(customData);
            }
            using (WWW www = new WWW(address, null, new Dictionary<string, string>() { { "user-agent", UserAgent } })) {
			    yield return www;
			    if (cb != null) {
                    string err = !string.IsNullOrEmpty(www.error) ? www.error : null;
				    string res = null;
				    if (err == null) {
					    res = www.text;
					    // The server signals failure in the body text: "409" maps to
					    // InvalidClientError and an empty body to CantCreateAccountError; any
					    // other body counts as success.
					    switch (res) {
					    case "409":
						    err = InvalidClientError;
						    res = null;
						    break;
					    case "":
						    err = CantCreateAccountError;
						    res = null;
						    break;
					    }
				    } else {
					    // The transport's own error text is replaced, so callers only ever see the
					    // constants above.
					    err = UnknownError;
				    }

				    if (err != null) {
					    cb (err, null, null);
					    yield break;
				    }

				    // A successful body is JSON in NetworkMessage form, and its Target and Payload
				    // become the two result values.
				    NetworkMessage creds = JsonSerialization.Deserialize<NetworkMessage> (res);
				    cb(err, creds.Target, creds.Payload);
			    }
		    }
	    }

	    public void RequestEntryPoint(string address, CallbackHandler cb) {
		    if (string.IsNullOrEmpty (address) && cb != null) {
			    cb ("Invalid address", null);
                return;
		    }
		    StartCoroutine (OnRequestEntryPoint (address, cb));
	    }

	    /// <summary>
	    /// Uses the same request shape as account creation. Here "409" maps to InvalidClientError
	    /// and "429" to NoFreeRoomsOnServerError; any other body is returned as the result, which
	    /// ReConnect uses as the WebSocket address.
	    /// </summary>
	    IEnumerator OnRequestEntryPoint(string address, CallbackHandler cb) {
		    using (WWW www = new WWW(address, null, new Dictionary<string, string>() { { "user-agent", UserAgent } })) {
			    yield return www;
			    if (cb != null) {
                    string err = !string.IsNullOrEmpty(www.error) ? www.error : null;
				    string res = null;
				    if (err == null) {
					    res = www.text;
					    switch (res) {
					    case "409":
						    err = InvalidClientError;
						    res = null;
						    break;
					    case "429":
						    err = NoFreeRoomsOnServerError;
						    res = null;
						    break;
					    }
				    } else {
					    err = UnknownError;
				    }
				    cb (err, res);
			    }
		    }
	    }
        
        public void Connect(string address, string login = null, string password = null, CallbackHandler cb = null) {
		    // A socket that is still opening also counts, so a second Connect cannot replace it
		    // mid-handshake.
		    if (IsConnected || (_ws != null && _ws.ReadyState == WebSocketState.Connecting)) {
			    if (cb != null) {
				    cb("Already connected", null);
			    }
			    return;
		    }

		    if (string.IsNullOrEmpty(address)) {
			    if (cb != null) {
				    cb("Invalid address", null);
			    }
			    return;
		    }

		    try
		    {
		        _ws = new WebSocket(address);
		        _ws.UserAgent = UserAgent;
		        _ws.OnOpen += OnConnect;
		        _ws.OnMessage += OnMessage;
		        _ws.OnClose += OnClose;
		        _ws.OnError += OnError;

		        if (!string.IsNullOrEmpty(login) && !string.IsNullOrEmpty(password))
		        {
		            // Credentials are set only when both values are non-empty; the true argument
		            // asks for them to be sent with the handshake instead of after a challenge.
		            _ws.SetCredentials(login, password, true);
		        }

		        if (cb != null)
		        {
		            // Stored under the fixed ID -1, which OnConnect enqueues once the socket
		            // opens; Update then calls it with (null, null). Dictionary.Add throws if a -1
		            // entry is still pending, and the catch below logs and rethrows.
		            _callbacks.Add(-1, cb);
		        }

		        _login = login;
		        // Returns at once. Success arrives through OnConnect and failure through OnError
		        // or OnClose, and all of them reach the caller only via Update.
		        _ws.ConnectAsync();
            }
		    catch (Exception e)
            {
		        Debug.LogError("Ex: "+e.Message);
		        throw;
		    }
		}

	    /// <summary>
	    /// Skips the handshake when already open. Otherwise it looks up an entry URL at
	    /// EntryPointAddress, then connects with the stored player credentials, and errors from
	    /// either step reach cb.
	    /// </summary>
	    public void ReConnect(CallbackHandler cb) {
		    if (IsConnected) {
			    cb (null, null);
			    return;
		    }

		    RequestEntryPoint(EntryPointAddress, (rerr, entryUrl) => {
			    if (rerr != null) {
				    cb (rerr, null);
				    return;
			    }

			    string login = SingletonBehaviour<Player.Credentials>.Instance.UserName;
			    string password = SingletonBehaviour<Player.Credentials>.Instance.Password;

			    Connect (entryUrl, login, password, (error, data) => {
				    cb (error, data);
			    });
		    });
	    }

	    public void Disconnect(string reason = null) {
		    // Only the first reason is kept until Update consumes it; repeated calls before that
		    // are ignored.
		    if (_disconnectingReason != null) {
			    return;
            }
		    _disconnectingReason = (reason != null) ? reason : DisconnectedError;
		    _login = null;
		    if (_ws != null) {
			    // Handlers are detached before Close, so closing here does not fire OnClose and
			    // overwrite the reason.
			    _ws.OnOpen -= OnConnect;
			    _ws.OnMessage -= OnMessage;
			    _ws.OnClose -= OnClose;
			    _ws.OnError -= OnError;
			    if (_ws.ReadyState != WebSocketState.Closed) {
				    _ws.Close ();
                }
			    _ws = null;
		    }
	    }

	    /// <summary>
	    /// Generic request: the payload goes out under the given command, and with a callback the
	    /// reply carrying the same ID is passed to cb as (null, payload).
	    /// </summary>
	    public void Send(string command, string payload, CallbackHandler cb) {
		    if (!IsConnected) {
			    if (cb != null) {
				    cb(DisconnectedError, null);
			    }
			    return;
		    }

		    NetworkMessage msg = new NetworkMessage { Command = command, Payload = payload };
		    if (cb != null) {
			    // Without a callback the ID stays unset, and any reply is routed by its Command
			    // instead.
			    msg.ID = PushCallback (cb);
		    }
		    string data = JsonSerialization.Serialize(msg);
            _ws.SendAsync(data, null);
		    ResetPingTime ();
	    }

        /// <summary>
        /// Sends already-serialized text unchanged; unlike Send, it returns silently when not
        /// connected and takes no reply callback.
        /// </summary>
        public void SendRaw(string data)
        {
            if (!IsConnected)
            {
                return;
            }
            
            _ws.SendAsync(data, null);
            ResetPingTime();
        }

	    public void Ping(string payload, CallbackHandler cb) {
		    if (!IsConnected) {
			    if (cb != null) {
				    cb(DisconnectedError, null);
			    }
			    return;
		    }

		    // With no callback, as in Update's keep-alive, the ping carries no ID.
		    NetworkMessage msg = new NetworkMessage { Command = "ping", Payload = payload };
		    if (cb != null) {
			    msg.ID = PushCallback (cb);
		    }
		    _ws.SendAsync(JsonSerialization.Serialize(msg), null);
		    ResetPingTime ();
	    }

	    public void JoinToGroup(string groupName, CallbackHandler cb = null) {
		    if (!IsConnected) {
			    if (cb != null) {
				    cb(DisconnectedError, null);
			    }
			    return;
		    }
		    NetworkMessage msg = new NetworkMessage { Command = "joinToGroup", Payload = groupName };
		    if (cb != null) {
			    msg.ID = PushCallback (cb);
		    }
		    string data = JsonSerialization.Serialize(msg);
            _ws.SendAsync(data, null);
		    ResetPingTime ();
	    }

	    public void LeaveGroup(string groupName, CallbackHandler cb = null) {
		    if (!IsConnected) {
			    if (cb != null) {
				    cb(DisconnectedError, null);
			    }
			    return;
		    }

		    // An empty group name is reported to cb as success without contacting the server.
		    if (string.IsNullOrEmpty(groupName)) {
			    Debug.LogWarning("Empty group");
			    if (cb != null) {
				    cb(null, null);
			    }
			    return;
		    }

		    NetworkMessage msg = new NetworkMessage { Command = "leaveGroup", Payload = groupName };
		    if (cb != null) {
			    msg.ID = PushCallback (cb);
		    }
		    string data = JsonSerialization.Serialize(msg);
		    Debug.Log("LeaveGroup: "+data);
            _ws.SendAsync(data, null);
		    ResetPingTime ();
	    }

	    public void SendToGroup(string groupName, string command, string payload) {
		    if (!IsConnected || string.IsNullOrEmpty(groupName)) {
			    return;
		    }

		    // The group, inner command and payload travel as a JSON string inside an "s2g"
		    // message, so the payload is escaped twice.
		    NetworkMessage body = new NetworkMessage {
			    Target = groupName,
			    Command = command,
			    Payload = payload
		    };

		    NetworkMessage msg = new NetworkMessage {
			    Command = "s2g",
			    Payload = JsonSerialization.Serialize(body)
		    };
		    string data = JsonSerialization.Serialize(msg);
		    _ws.SendAsync(data, null);
		    ResetPingTime ();
	    }

	    public void GetGroupUserCount(string groupName, CallbackHandler cb) {
		    // An empty group name returns here before the connection check, without calling cb.
		    if (string.IsNullOrEmpty(groupName)) {
			    return;
		    }

		    if (!IsConnected) {
			    if (cb != null) {
				    cb (DisconnectedError, null);
			    }
			    return;
		    }

		    NetworkMessage msg = new NetworkMessage { Command = "gguc", Payload = groupName };
		    if (cb != null) {
			    msg.ID = PushCallback (cb);
		    }
		    string data = JsonSerialization.Serialize(msg);
		    _ws.SendAsync(data, null);
		    ResetPingTime ();
	    }

	    public void CreateGroupObject(string groupName, string payload) {
		    if (!IsConnected || string.IsNullOrEmpty(groupName)) {
			    return;
		    }

            // Wrapped like SendToGroup but with no inner command, so the payload is again escaped
            // twice.
            NetworkMessage body = new NetworkMessage
            {
                Target = groupName,
                Payload = payload
		    };

		    NetworkMessage msg = new NetworkMessage {
			    Command = "newGrpObj",
                Payload = JsonSerialization.Serialize(body)
		    };
		    string data = JsonSerialization.Serialize(msg);
		    _ws.SendAsync(data, null);
		    ResetPingTime ();
	    }

	    public void RemoveGroupObject(string groupName, int objID) {
		    if (!IsConnected || string.IsNullOrEmpty(groupName)) {
			    return;
		    }

		    // The object ID travels as its decimal text; this send does not push back the ping
		    // deadline.
		    NetworkMessage body = new NetworkMessage {
			    Target = groupName,
			    Payload = objID.ToString()
		    };

		    NetworkMessage msg = new NetworkMessage {
			    Command = "delGrpObj",
			    Payload = JsonSerialization.Serialize(body)
		    };
		    string data = JsonSerialization.Serialize(msg);
		    _ws.SendAsync(data, null);
	    }

	    /// <summary>
	    /// Duplicate registrations are allowed and each is invoked; empty commands and null
	    /// callbacks are ignored.
	    /// </summary>
	    public void Subscribe(string command, CallbackHandler cb) {
		    if (!string.IsNullOrEmpty(command) && cb != null) {
			    if (!_eventHandlers.ContainsKey(command)) {
				    _eventHandlers.Add(command, new List<CallbackHandler>());
			    }
			    _eventHandlers[command].Add(cb);
		    }
	    }

        public void Unsubscribe(string command, CallbackHandler cb) {
		    if (!string.IsNullOrEmpty(command) && cb != null &&
		        _eventHandlers.ContainsKey(command) && _eventHandlers[command].Contains(cb)) {
			    // List.Remove drops only the first matching entry, so a handler added twice needs
			    // two calls.
			    _eventHandlers[command].Remove(cb);
			    if (_eventHandlers[command].Count == 0) {
				    _eventHandlers.Remove (command);
			    }
		    }
	    }

	    public void JoinToMatcher() {
		    if (!IsConnected) {
			    return;
		    }

		    NetworkMessage msg = new NetworkMessage { Command = "joinToMatch" };
		    string data = JsonSerialization.Serialize(msg);
		    _ws.SendAsync(data, null);
		    ResetPingTime ();
	    }

	    public void LeaveMatcher() {
		    if (!IsConnected) {
			    return;
		    }

		    NetworkMessage msg = new NetworkMessage { Command = "leaveMatch" };
		    string data = JsonSerialization.Serialize(msg);
		    _ws.SendAsync(data, null);
		    ResetPingTime ();
	    }

	    // ########################
	    // Private API
	    // ########################

	    int PushCallback(CallbackHandler cb) {
		    // ID 0 means no callback. IDs restart at 1 whenever nothing is pending: two requests
		    // take 1 and 2, and once both replies arrive the next request takes 1 again.
		    int id = 0;
		    if (cb != null) {
			    if (_callbacks.Count == 0) {
				    _packetID = 1;
                    }
			    id = _packetID++;
			    _callbacks[id] = cb;
		    }
		    return id;
	    }

	    /// <summary>
	    /// Returns and removes the callback for id, or returns null when none is pending, which
	    /// includes the 0 used for messages without an ID.
	    /// </summary>
	    CallbackHandler PopCallback(int id) {
		    if (_callbacks.ContainsKey(id)) {
			    CallbackHandler cb = _callbacks[id];
			    _callbacks.Remove(id);
			    return cb;
		    }
		    return null;
	    }

	    void RaiseEvent(string command, string payload) {
		    if (_eventHandlers.ContainsKey(command)) {
			    // Iterates from the end so a handler that unsubscribes itself during the call does
			    // not make the next one be skipped; each handler's exception is logged and the
			    // rest still run.
			    for (int i = _eventHandlers[command].Count - 1; i >= 0; i--) {
				    try {
					    _eventHandlers[command][i] (null, payload);
				    } catch (Exception e) {
					    Debug.Log (command);
					    Debug.LogError (e);
				    }
			    }
		    }
	    }

	    // ########################
	    // Callbacks
	    // ########################

	    void OnConnect(object sender, EventArgs e) {
		    // May run off the main thread, so the open event is queued as a message with ID -1,
		    // matching the Connect callback, for Update to deliver.
		    NetworkMessage msg = new NetworkMessage { ID = -1 };
		    lock (_inputMessages) {
			    _inputMessages.Enqueue (msg);
		    }
	    }

	    void OnMessage(object sender, MessageEventArgs e) {
		    try {
			    // Parsing happens here, off the main thread; text that fails to parse is logged
			    // and dropped.
			    NetworkMessage msg = JsonSerialization.Deserialize<NetworkMessage> (e.Data);
			    lock (_inputMessages) {
				    _inputMessages.Enqueue (msg);
			    }
		    } catch (Exception ex) {
			    Debug.Log("Invalid json data: "+e.Data+"\n"+ex);
		    }
	    }

	    void Update() {
		    // While a disconnect is pending, this frame only fails callbacks and raises the event;
		    // queued messages wait for the next frame.
		    if (_disconnectingReason != null) {
			    if (_callbacks.Count > 0) {
				    // Callbacks are copied and the dictionary cleared before any is invoked, so a
				    // callback that sends or reconnects does not change the collection
				    // mid-iteration.
				    CallbackHandler[] rem = new CallbackHandler[_callbacks.Count];
				    _callbacks.Values.CopyTo (rem, 0);
				    _callbacks.Clear ();
				    foreach (var cb in rem) {
					    cb (_disconnectingReason, null);
				    }
			    }
                if (OnNetworkDisconnectedEvent != null)
                {
                    OnNetworkDisconnectedEvent(_disconnectingReason);
                }

                _disconnectingReason = null;
                return;
		    }

		    lock (_inputMessages) {
			    while (_inputMessages.Count > 0) {
				    NetworkMessage msg = _inputMessages.Dequeue ();
				    // A message whose ID matches a pending callback goes only to that callback;
				    // otherwise its Command, if present, selects the subscribed handlers.
				    CallbackHandler cb = PopCallback (msg.ID.GetValueOrDefault());
				    if (cb != null) {
					    cb (null, msg.Payload);
					    continue;
				    }
				    if (!string.IsNullOrEmpty (msg.Command)) {
					    RaiseEvent (msg.Command, msg.Payload);
				    }
			    }
		    }

		    // Pings only after PingTimeout seconds with no send, since every send resets the
		    // deadline.
		    if (IsConnected && Time.realtimeSinceStartup >= _nextPingTime) {
			    ResetPingTime ();
			    Ping (null, null);
		    }
	    }

	    void OnClose(object sender, CloseEventArgs e) {
		    Debug.LogWarning("Network Manager: OnClose: HTTPStatusCode = "+e.HttpStatusCode+" Code"+ e.Code+" Reason = "+e.Reason);
            string errCode;
		    // The close status picks one of the error constants, and any status not listed becomes
		    // UnknownError.
		    switch ((ErrorCode) e.HttpStatusCode) {
		    case ErrorCode.NoRoom:
			    errCode = NoFreeRoomsOnServerError;
			    break;
		    case ErrorCode.InvalidCredentials:
			    errCode = InvalidCredentialsError;
			    break;
		    case ErrorCode.InvalidClient:
			    errCode = InvalidClientError;
			    break;
		    default:
			    errCode = UnknownError;
			    break;
		    }

		    Disconnect (errCode);
	    }

	    void OnError(object sender, WebSocketSharp.ErrorEventArgs e) {
            Debug.LogError("Network Manager: OnError" + e.Message);
            // The error text is only logged; callers receive UnknownError.
            Disconnect (UnknownError);
	    }

	    void OnNetworkObjectCreated(string error, string data) {
		    if (OnCreateNetworkObjectEvent != null) {
			    NetworkMessage msg = JsonSerialization.Deserialize<NetworkMessage>(data);
			    // The flag is true when the object's Target equals the login given to the current
			    // Connect.
			    OnCreateNetworkObjectEvent(_login == msg.Target, msg);
		    }
	    }

	    void OnNetworkObjectRemoved(string error, string data) {
		    if (OnDestroyNetworkObjectEvent != null) {
			    // The payload is JSON for a single integer object ID.
			    int id = JsonSerialization.Deserialize<int>(data);
                OnDestroyNetworkObjectEvent (id);
		    }
	    }

	    void OnJoinedGroup(string error, string data) {
		    if (OnJoinedGroupEvent != null) {
			    NetworkMessage msg = JsonSerialization.Deserialize<NetworkMessage>(data);
			    OnJoinedGroupEvent (msg.Target, msg.Payload);
		    }
	    }

	    void OnLeaveGroup(string error, string data) {
		    if (OnLeaveGroupEvent != null) {
			    NetworkMessage msg = JsonSerialization.Deserialize<NetworkMessage>(data);
			    OnLeaveGroupEvent (msg.Target, msg.Payload);
		    }
	    }

	    void OnNetworkClientMatched(string error, string data) {
		    if (OnClientMatchedEvent != null) {
			    NetworkMessage msg = JsonSerialization.Deserialize<NetworkMessage>(data);
			    MatchInfo matchInfo = JsonSerialization.Deserialize<MatchInfo>(msg.Payload);
			    // The match details are JSON nested inside the payload, and the message's ID,
			    // Target and Command are passed alongside them.
			    OnClientMatchedEvent (msg.ID.Value, matchInfo, msg.Target, msg.Command);
		    }
	    }

	    public void ClearEventFromSubscribers ()
	    {
		    // Replaces every subscriber with an empty handler, so earlier listeners stop receiving
		    // and the null checks above always pass afterwards.
		    OnNetworkDisconnectedEvent = (a) => {  };
		    OnCreateNetworkObjectEvent = (a,b)=> { };
		    OnDestroyNetworkObjectEvent = (a)=> { };
		    OnLeaveGroupEvent = (a,b) => { };
		    OnJoinedGroupEvent = (a,b) => { };
		    OnClientMatchedEvent = (a,b,c,d) => { };
	    }

	    /// <summary>
	    /// Replies arrive as JSON statistics; on any error or empty reply, result gets (null, null)
	    /// instead of the nickname.
	    /// </summary>
	    public void GetStatistics(string nickname, Action<string, Data.Statistics> result)
	    {
		    Send("gst", nickname, (err, data) =>
		    {
			    if (string.IsNullOrEmpty(err) && !string.IsNullOrEmpty(data))
			    {
				    Data.Statistics statistics = JsonSerialization.Deserialize<Data.Statistics>(data);
				    if (result != null)
					    result(nickname, statistics);

			    }
			    else if (result != null)
				    result(null, null);
		    });

	    }

	    public void CheckCompetition(Action<Data.CompetitionData> result)
	    {
		    Send("gac", null, (err, data) =>
		    {
			    if (string.IsNullOrEmpty(err) && !string.IsNullOrEmpty(data))
			    {
				    Data.CompetitionData cData = JsonSerialization.Deserialize<Data.CompetitionData>(data);
				    if (result != null)
				    {
					    // Current is updated only when a result callback was given.
					    Data.CompetitionData.Current = cData;
					    result(cData);
				    }
			    }
			    else if (result != null)
				    result(null);
		    });
	    }

	    public void EnrollInCompetition(Action<int> result)
	    {
		    // -1 signals failure; otherwise the reply text is parsed as an integer.
		    Send("enc", null, (err, competitionNumber) =>
		    {
			    if (!string.IsNullOrEmpty(err))
			    {
				    Debug.LogError(err);
				    result(-1);
			    }
			    else
			    {
				    Debug.Log("enrollment result:" + competitionNumber);
				    result(int.Parse(competitionNumber));
			    }
		    });
	    }
    }
}
