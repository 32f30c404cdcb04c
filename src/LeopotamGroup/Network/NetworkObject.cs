/*
 * Mirrors one scene object over the network through NetworkManager, identified by its ID within a
 * group. While it is the owner, a coroutine about 20 times a second lets OnSendEvent write binary
 * state, then base64-encodes that state and sends it to the group as hand-built JSON. Incoming
 * messages for command "_" plus the ID are decoded into OnReceiveEvent's reader or, for
 * whitelisted names, forwarded as Unity SendMessage calls. The ID setter, enable and disable, and
 * ownership changes re-subscribe the object and restart or stop that coroutine.
 */
using UnityEngine;
using System.Collections;
using Universal.Patterns;
using LeopotamGroup.Serialization;
using System.IO;
using System.Text;
using System;
using System.Collections.Generic;

namespace LeopotamGroup.Network {
    public sealed class NetworkObject : MonoBehaviour {
	    /// <summary>
	    /// Waits 1/FrameRate = 0.05 seconds between sends, then one more fixed update.
	    /// </summary>
	    readonly YieldInstruction _frameRateWaiter = new WaitForSeconds(1.0f / FrameRate);
	    readonly YieldInstruction _fixedFrameWaiter = new WaitForFixedUpdate();
	    const int FrameRate = 20;

	    public event Action<BinaryReader> OnReceiveEvent;
	    public event Action<BinaryWriter> OnSendEvent;

	    public GameObject RpcReceiver;
	    /// <summary>
	    /// Only names in this list are delivered by ProcessNetworkData; anything else is dropped.
	    /// </summary>
	    public string[] RpcMethods;

	    int _id;
	    bool _isOwner;
	    string _group;

	    BinaryWriter _writer;
	    BinaryReader _reader;

	    /// <summary>
	    /// Command this object listens on, "_" plus the ID, or null while the ID is not positive;
	    /// refreshed on every Subscribe call.
	    /// </summary>
	    string _cachedSubscribeID;
	    IEnumerator _onSendingProcess;

	    /// <summary>
	    /// One buffer shared by all instances and both directions; each send and receive resets its
	    /// length first, so it only ever holds the current packet.
	    /// </summary>
	    static readonly MemoryStream _stream = new MemoryStream(2000);
	    static readonly StringBuilder _sb = new StringBuilder(512);

	    public bool IsOwner {
		    get { return _isOwner;}
		    set {
			    if (_isOwner != value) {
				    _isOwner = value;
				    ValidateSendingProcess ();
			    }
		    }
	    }

	    public string Group {
		    get {return _group;}
		    set { _group = value; }
	    }

	    public int ID {
		    get {return _id;}
		    set {
			    if (value != _id) {
				    // The old ID's subscription is removed before the change, and a new one is
				    // added only for positive IDs.
				    Subscribe (false);
				    _id = value;
				    if (_id > 0) {
					    Subscribe (true);
				    }
				    ValidateSendingProcess ();
			    }
		    }
	    }

	    #region Callbacks

	    void Awake() {
		    _reader = new BinaryReader (_stream);
		    _writer = new BinaryWriter (_stream);
		    if (RpcReceiver == null) {
			    RpcReceiver = gameObject;
		    }
		    // Created once and reused: ValidateSendingProcess stops and starts this same iterator
		    // rather than a fresh one.
		    _onSendingProcess = OnSendingProcess();
	    }

	   IEnumerator OnSendingProcess() {
		    if (IsOwner) {
			    while (true) {
				    if (OnSendEvent != null) {
					    // Resetting the length before listeners write means Send sees position > 0
					    // only when something was written this tick.
					    _stream.SetLength(0);
					    OnSendEvent(_writer);
					    _writer.Flush ();
					    Send();
				    }
				    yield return _frameRateWaiter;
				    yield return _fixedFrameWaiter;
			    }
		    }
	    }

	    void Subscribe(bool state) {
		    _cachedSubscribeID = GetObjectSubscribeID();
		    if (state) {
                // Removes any existing registration first, so repeated enables do not register
                // ProcessNetworkData twice.
                Subscribe (false);
				SingletonBehaviour<NetworkManager>.Instance.Subscribe(_cachedSubscribeID, ProcessNetworkData);
			}
		    else if (SingletonBehaviour<NetworkManager>.IsInstanceCreated())
			    SingletonBehaviour<NetworkManager>.Instance.Unsubscribe(_cachedSubscribeID, ProcessNetworkData);
	    }

	    void ValidateSendingProcess() {
		    StopCoroutine (_onSendingProcess);
		    // Sending runs only for an enabled, active, owned object with a positive ID; any other
		    // state leaves it stopped.
		    if (enabled && gameObject.activeSelf && IsOwner && ID > 0) {
			    StartCoroutine (_onSendingProcess);
		    }
	    }

	    void OnEnable() {
		    Subscribe (true);
		    ValidateSendingProcess ();
	    }

	    void OnDisable() {
		    Subscribe (false);
		    ValidateSendingProcess ();
	    }

	    void ProcessNetworkData(string err, string data) {
		    try
		    {
			    NetworkMessage msg = JsonSerialization.Deserialize<NetworkMessage>(data);
			    switch (msg.Target)
			    {
				    // Target "_" marks binary state: the base64 payload is copied into the shared
				    // stream, rewound to 0 and read by OnReceiveEvent.
				    case "_":
					    if (OnReceiveEvent != null)
					    {
						    _stream.SetLength(0);
						    byte[] bytes = Convert.FromBase64String(msg.Payload);
						    _stream.Write(bytes, 0, bytes.Length);
						    _stream.Flush();
						    _stream.Position = 0;
						    OnReceiveEvent(_reader);
					    }
					    break;
				    default:
					    // Other targets are RPC names; DontRequireReceiver keeps a missing method
					    // from raising an error.
					    if (RpcMethods != null && Array.IndexOf(RpcMethods, msg.Target) != -1)
					    {
						    RpcReceiver.SendMessage(msg.Target, msg.Payload, SendMessageOptions.DontRequireReceiver);
					    }
					    break;
			    }
		    }
		    catch (Exception e)
		    {
			    Debug.LogError(e);
		    }
	    }

	    void Send() {
		    if (IsOwner && _stream.Position > 0 && _group != null && _cachedSubscribeID != null && SingletonBehaviour<NetworkManager>.IsInstanceCreated()) {
			    _sb.Length = 0;
			    // Builds the group message by hand. The outer "s2g" message wraps the group and
			    // the subscribe ID as command, and these wrap an inner object holding "_" and the
			    // base64 state; each level adds a layer of backslash escaping.
			    _sb.AppendFormat ("{{\"c\":\"s2g\",\"p\":\"{{\\\"t\\\":\\\"{0}\\\",\\\"c\\\":\\\"{1}\\\",\\\"p\\\":\\\"{{\\\\\\\"t\\\\\\\":\\\\\\\"_\\\\\\\",\\\\\\\"p\\\\\\\":\\\\\\\"{2}\\\\\\\"}}\\\"}}\"}}",
				    _group, _cachedSubscribeID, Convert.ToBase64String(_stream.ToArray()));
			    SingletonBehaviour<NetworkManager>.Instance.SendRaw (_sb.ToString ());
		    }
	    }

	    public void CallRpcMethod(string method, string payload = null) {
		    if (_group != null && _cachedSubscribeID != null && !string.IsNullOrEmpty(method)) {
                // The method name goes in Target, so the receiving ProcessNetworkData can check it
                // against RpcMethods.
                NetworkMessage payloadMsg = new NetworkMessage { Payload = payload, Target = method };
		        var payloadMsgStr = JsonSerialization.Serialize(payloadMsg);
			    SingletonBehaviour<NetworkManager>.Instance.SendToGroup(Group, _cachedSubscribeID, payloadMsgStr);
		    }
	    }

	   string GetObjectSubscribeID() {
		    return (ID > 0) ? ("_" + ID) : null;
	    }

	    #endregion
    }
}
