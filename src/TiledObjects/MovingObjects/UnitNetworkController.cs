/*
 * Links a player's unit to the game server in two ways. Static request methods put their arguments
 * into a NetworkMessage or a bare string and send them through NetworkManager.Instance under a
 * short command code. Each reply callback reads the JSON into a small response struct, updates
 * PlayerProfile.Current where needed, and passes an error string plus any result to the caller.
 * Private instance handlers take serialized strings and replay remote actions on the unit this
 * component belongs to, using references cached in Awake. Most handler arguments are a JSON
 * SerializableVector, turned into a Vector3 and matched to a prop, platform or tiled object at
 * that spot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LeopotamGroup.Serialization;
using LeopotamGroup.Network;
using Player;
using GamePlay;
using Universal.Patterns;
using Slime = TiledObjects.Slime;

namespace TiledObjects.MovingObjects
{
	public class UnitNetworkController : MonoBehaviour
	{
		#region PUBLIC
		/// <summary>
		/// Returns the NetworkObject that Awake cached from the same GameObject, so it stays null
		/// until Awake has run.
		/// </summary>
		public NetworkObject NetworkObject
		{
			get {return _networkObject;}
		}
				
		// DELEGATES
        public delegate void RequestProfileCallback(string error, PlayerProfile playerProfile);
        /// <summary>
        /// A callback with a nullable response gets null when the request failed or the reply was
        /// empty; PurchaseSlotCallback instead always gets a struct, which is zeroed on failure.
        /// </summary>
        public delegate void SellPieceCallback(string error, SellPieceResponse? response);
        public delegate void AddCoinsCallback(string error, AddCoinsResponse? response);
        public delegate void SellArtefactCallback(string error, SellArtefactResponse? response);
        public delegate void BuySellPowerupCallback(string error, BuySellPowerupResponse? response);
        public delegate void PurchaseSlotCallback(string error, PurchaseSlotResponse response);
		public delegate void TopTenCallback(string error, TopTen? response);
		public delegate void GetRankCallback(string error, GetRankResponse? response);
		/// <summary>
		/// Gets the owned powerup list and the equipped powerup list from one consume reply, or two
		/// nulls on error.
		/// </summary>
		public delegate void ConsumeCallback(string error, List<int> powerups, List<int> equippedPowerups);
        public delegate void EquipCallback(string error, List<int> response);
		// TYPES
		public struct BuySellPowerupResponse
		{
			public int coins;
			public int[] powerups;
		}
		
		/// <summary>
		/// Scores is built by GetTopTen from a flat string list in the reply, one entry per name
		/// and score pair.
		/// </summary>
		public struct TopTen
		{
			public List<UserScore>	Scores;
		}
		/// <summary>
		/// The numeric values are sent as text payloads by GetTopTen and GetRank, so changing them
		/// changes what is sent: City goes out as "3".
		/// </summary>
		public enum LeaderboardType
		{
			Global = 1,
			Country = 2,
			City = 3
		}
		
		public struct GetRankResponse
		{
			public int rank;
			public float score;
		}
		
		/// <summary>
		/// ConsumePowerup copies pus into Powerups and eqs into EquippedPowerups.
		/// </summary>
		public struct ConsumePowerupResponse
		{
			public List<int>	pus;
			public List<int>	eqs;
		}
		
        /// <summary>
        /// Returned by value, so a failed BuySlot still hands the callback a struct with coins and
        /// newSlots set to zero.
        /// </summary>
        public struct PurchaseSlotResponse
        {
            public int coins;
            public int newSlots;
        }
		public struct AddCoinsResponse
		{
			public int coins;
		}
		public struct SellPieceResponse
		{
			public int coins;
			public int[] pieces;
			
		}
		public struct SellArtefactResponse
		{
			public int coins;
			public int artefacts;
		}
		/// <summary>
		/// HandleUnlockUnitResponse copies this whole struct into the profile, replacing the unit
		/// list, the active unit and the coin total.
		/// </summary>
		public struct BuyUnitResponse
		{
			public int activeUnit;
			public int[] units;
			public int coins;
		}
		
		public struct ActivateUnitResponse
		{
			public int activeUnit;
			public int[] units;
		}
		
		/// <summary>
		/// AddPiece passes count and pieces to UpdateArtefactData, together with the pieceID the
		/// caller supplied.
		/// </summary>
		public struct AddPieceResponse
		{
			public int count;
			public int[] pieces;
		}
		public struct UserScore
		{
			public string name;
			public float score;
		}
		
		/// <summary>
		/// Reply shape for EquipPowerup; res is used as the full equipped list after the change,
		/// not as a delta.
		/// </summary>
		public struct SingleArrayResponse
		{
			public List<int>	res;
		}
		
		/// <summary>
		/// Raw leaderboard reply in which even indices hold names and odd indices hold scores as
		/// invariant-culture text.
		/// </summary>
		private struct TopTenInfo
		{
			public List<string>	TopTen;
		}
		#endregion
		#region PRIVATE
		
		/// <summary>
		/// Set in Awake; the action handlers below use these three references without checking for
		/// null.
		/// </summary>
		private GamePlay.CameraFollow _cameraBehaviour;
		private NetworkObject 		_networkObject;
		private Unit				_unit;
		
		#endregion
		#region PUBLIC		
		/// <summary>
		/// Sends with no payload. On a successful, non-empty reply it replaces
		/// PlayerProfile.Current and pushes the nickname to Credentials. The callback's second
		/// argument is always null, so callers read the result from PlayerProfile.Current.
		/// </summary>
		public static void RequestProfile(CallbackHandler cb)
		{
			NetworkManager.Instance.Send("gtl",null,(string err, string message) =>
                {
					if(string.IsNullOrEmpty(err) && !string.IsNullOrEmpty(message))
					{
						PlayerProfile profile = JsonSerialization.Deserialize<PlayerProfile>(message);
						PlayerProfile.Current = profile;
						Credentials.Instance.ChangeNickName(profile.Nickname);
					}
					else
                    	Debug.LogError(err);
                    
					cb(err, null);
                }
            );
		}
		
        /// <summary>
        /// Rejects a null or empty name locally with no round trip; otherwise the raw name is sent
        /// without a NetworkMessage wrapper and the reply is forwarded as it is.
        /// </summary>
        public static void ChangeNickName(string newName, CallbackHandler cb)
        {
            if(string.IsNullOrEmpty(newName))
            {
                cb("Nickname empty.", null);
                return;
            }

            NetworkManager.Instance.Send("cnn", newName, (string err, string message)=>
            {
                cb(err, message);
            }
            );
        }
		/// <summary>
		/// Clears and refills the unit list instead of merging, so the reply must carry every owned
		/// unit. Does nothing while no profile is loaded.
		/// </summary>
		static void HandleActivateUnitResponse(ActivateUnitResponse response) {
			if (PlayerProfile.Current != null) {
				PlayerProfile.Current.Units.Clear ();
				PlayerProfile.Current.Units.AddRange (response.units);
				PlayerProfile.Current.ActiveUnit = response.activeUnit;
			}
		}
		/// <summary>
		/// The unit ID travels as text in Payload. A reply of exactly "hack attempt" is not parsed
		/// and leaves the profile untouched. The callback still receives only err and null.
		/// </summary>
		public static void BuyUnitCoins(int unitID, CallbackHandler cb)
		{
			Debug.Log("BuyUnitCoins");			
			var msg = new NetworkMessage();
			msg.Payload = unitID.ToString();
			var msgStr = JsonSerialization.Serialize(msg);			
			NetworkManager.Instance.Send("bunc", msgStr, (string err, string message)=>
			{
				if(string.IsNullOrEmpty(err) && message != "hack attempt") {
                    BuyUnitResponse buyUnitResponse = JsonSerialization.Deserialize<BuyUnitResponse>(message);
                    HandleUnlockUnitResponse(buyUnitResponse);
                }
                cb(err, null);
			}
			);
		}
		
		/// <summary>
		/// Parses the reply only when err is empty and the message is non-empty; the profile's
		/// coins are not touched on this path.
		/// </summary>
		public static void ActivateUnit(int unitID, CallbackHandler cb)
		{					
			var msg = new NetworkMessage();
			msg.Payload = unitID.ToString();
			var msgStr = JsonSerialization.Serialize(msg);			
			NetworkManager.Instance.Send("aun", msgStr, (string err, string message)=>
			{
				if(string.IsNullOrEmpty(err) && !string.IsNullOrEmpty(message)) {
					ActivateUnitResponse response = JsonSerialization.Deserialize<ActivateUnitResponse>(message);
					HandleActivateUnitResponse(response);
				}					
				cb(err, null);
			}
			);
		}
		/// <summary>
		/// Does the same as HandleActivateUnitResponse and also overwrites Coins with the server's
		/// total.
		/// </summary>
		static void HandleUnlockUnitResponse(BuyUnitResponse response) {
			if (PlayerProfile.Current != null) {
				PlayerProfile.Current.Units.Clear ();
				PlayerProfile.Current.Units.AddRange (response.units);
				PlayerProfile.Current.ActiveUnit = response.activeUnit;
				PlayerProfile.Current.Coins = response.coins;
			}
		}
		/// <summary>
		/// The reply is read as an ActivateUnitResponse, so only the unit list and the active unit
		/// change, not the coin total.
		/// </summary>
		public static void UnlockUnit(int unitID, CallbackHandler cb)
		{
			var msg = new NetworkMessage();
			msg.Payload = unitID.ToString();
			var msgStr = JsonSerialization.Serialize(msg);			
			NetworkManager.Instance.Send("unu", msgStr, (string err, string message)=>
			{
				if(string.IsNullOrEmpty(err) && message != "hack attempt") {
                    ActivateUnitResponse response = JsonSerialization.Deserialize<ActivateUnitResponse>(message);
					HandleActivateUnitResponse(response);
				}
                cb(err, null);
			}
			);
		}

        /// <summary>
        /// Serializes the ID array straight to JSON with no NetworkMessage. The raw reply goes to
        /// an optional callback and the profile is not updated.
        /// </summary>
        public static void UnlockUnits(int[] unitIDs, CallbackHandler cb)
        {            
            NetworkManager.Instance.Send("uluns", JsonSerialization.Serialize(unitIDs), (string err, string message) =>
            {
                if(cb != null)
                    cb(err, message);
            }
            );
        }
		
        /// <summary>
        /// The powerup ID goes in Command and the equip flag in Payload as "1" or "0". On success
        /// the returned list becomes EquippedPowerups. cb is called without a null check, so it
        /// must be supplied.
        /// </summary>
        public static void EquipPowerup(int powerupID, bool isEquip, EquipCallback cb)
        {
            var msg = new NetworkMessage();
            msg.Command = powerupID.ToString();
            msg.Payload = isEquip ? "1" : "0";
            var msgStr = JsonSerialization.Serialize(msg);
            NetworkManager.Instance.Send("eqp", msgStr, (string err, string message) =>
                {
                    if (string.IsNullOrEmpty(err))
                    {
                        var response = JsonSerialization.Deserialize<SingleArrayResponse>(message);

                        if (PlayerProfile.Current != null)
                        {
                            // Clear empties the old list object itself before it is replaced, so
                            // any code still holding that list sees it empty.
                            PlayerProfile.Current.EquippedPowerups.Clear();
                            PlayerProfile.Current.EquippedPowerups = response.res;
                        }
                        cb(null, response.res);
                    }
                    else
                    {
                        cb(err, null);
                    }
                }
            );
        }
		
		/// <summary>
		/// Sends only the powerup ID in Command. The reply carries both the owned and the equipped
		/// lists, and both replace the profile's lists.
		/// </summary>
		public static void ConsumePowerup(int powerupID, ConsumeCallback cb)
        {
            var msg = new NetworkMessage();
            msg.Command = powerupID.ToString();
            var msgStr = JsonSerialization.Serialize(msg);
            NetworkManager.Instance.Send("cpu", msgStr, (string err, string message) =>
                {
                    if (string.IsNullOrEmpty(err))
                    {
                        ConsumePowerupResponse response = JsonSerialization.Deserialize<ConsumePowerupResponse>(message);
                        if (PlayerProfile.Current != null)
                        {
                            PlayerProfile.Current.EquippedPowerups.Clear();
                            PlayerProfile.Current.EquippedPowerups = response.eqs;
							
							PlayerProfile.Current.Powerups.Clear();
                            PlayerProfile.Current.Powerups = response.pus;
                        }
						// Here the callback is optional, unlike in EquipPowerup.
						if (cb != null) {
							cb(null, response.pus, response.eqs);
						}
                    }
                    else
                    {
						if (cb != null) {
							cb(err, null, null);
						}
                    }
                }
            );
        }
        
		/// <summary>
		/// Only artefactID and partID are sent; pieceID stays local and keys the profile update.
		/// PlayerProfile.Current must be set by the time a successful reply arrives.
		/// </summary>
		public static void AddPiece(int artefactID, int partID, int pieceID, CallbackHandler cb)
		{
            var msg = new NetworkMessage();
            msg.Command = artefactID.ToString();
            msg.Payload = partID.ToString();
            var msgStr = JsonSerialization.Serialize(msg);
            NetworkManager.Instance.Send("adp", msgStr, (string err, string message) =>
            {
                if(string.IsNullOrEmpty(err))
                {
                    var response = JsonSerialization.Deserialize<AddPieceResponse>(message);
                    PlayerProfile.Current.UpdateArtefactData(pieceID, response.count, response.pieces);
                }
                if(cb != null)
                    cb(err, message);
            }
            );
		}
		
		/// <summary>
		/// Target carries the display name, Command the win state, and Payload the elapsed seconds
		/// in invariant culture, so 12.5 is sent as "12.5" on any device locale.
		/// </summary>
		public static void SubmitMatchResult(int winState, float elapsedSeconds, CallbackHandler cb = null)
		{
            var msg = new NetworkMessage();
			msg.Target = Player.Credentials.Instance.DisplayName;
			msg.Command = winState.ToString();
			msg.Payload = elapsedSeconds.ToString(System.Globalization.CultureInfo.InvariantCulture);
            var msgStr = JsonSerialization.Serialize(msg);
            NetworkManager.Instance.Send("smr", msgStr, (string err, string message) =>
            {
                if(cb != null)
                    cb(err, message);
            }
            );
		}
		
        /// <summary>
        /// The payload is just the leaderboard number as text, not a NetworkMessage.
        /// </summary>
        public static void GetTopTen(LeaderboardType leaderboardType, TopTenCallback cb)
        {
            var msgStr = ((int)leaderboardType).ToString();
            NetworkManager.Instance.Send("tot", msgStr, (string err, string message) =>
            {
                if (string.IsNullOrEmpty(err) && !string.IsNullOrEmpty(message))
                {
                    var topTen = new TopTen();
                    var info = JsonSerialization.Deserialize<TopTenInfo>(message);
                    topTen.Scores = new List<UserScore>();
					
					// Steps two entries at a time, so ["p1","10.5","p2","8"] yields two scores: p1
					// with 10.5 and p2 with 8.
					for (int i = 0; i < info.TopTen.Count; i+=2) {
						topTen.Scores.Add (new UserScore() {name = info.TopTen[i], score = float.Parse(info.TopTen[i+1], System.Globalization.CultureInfo.InvariantCulture)});
					}
					
					if(cb != null) {
	                    cb(err, topTen);
					}
                }
                else
				{
                    Debug.LogError(err);
					if(cb != null) {
						cb(err, null);
					}
				}
            }
            );
        }
		
		/// <summary>
		/// Command carries the player's display name and Payload the leaderboard number as text.
		/// </summary>
		public static void GetRank(LeaderboardType leaderboardType, GetRankCallback cb)
		{
			var msgStr = ((int)leaderboardType).ToString();
            var msg = new NetworkMessage();
            msg.Command = Player.Credentials.Instance.DisplayName;
			msg.Payload = msgStr;
            string sendMsgStr = JsonSerialization.Serialize(msg);
			
            NetworkManager.Instance.Send("gra", sendMsgStr, (string err, string message) =>
            {
                if (string.IsNullOrEmpty(err) && !string.IsNullOrEmpty(message))
                {
                    var resp = new GetRankResponse();
                    resp = JsonSerialization.Deserialize<GetRankResponse>(message);
					if(cb != null) {
	                    cb(err, resp);
					}
                }
                else if(cb != null) {
                    cb(err, null);
				}
            }
            );
		}
		
		/// <summary>
		/// dCoins goes in Command. The response stays null on error or on an empty reply, and the
		/// profile is not changed here.
		/// </summary>
		public static void AddCoins(int dCoins, AddCoinsCallback cb)
		{			
			var msg = new NetworkMessage();
			msg.Command = dCoins.ToString();
			var msgStr = JsonSerialization.Serialize(msg);
			NetworkManager.Instance.Send("adc",  msgStr, (string err, string message) =>
            {
                AddCoinsResponse? resp = null;
				
                if (string.IsNullOrEmpty(err) && !string.IsNullOrEmpty(message))
                {
                    resp = new AddCoinsResponse();
                    resp = JsonSerialization.Deserialize<AddCoinsResponse>(message);
                }
                cb(err, resp);
            }
            );
		}
		
		/// <summary>
		/// Sends nothing when no NetworkManager exists or it is not connected. EarnedCoins grows by
		/// eCoins only after the server replies without error, so the local tally counts only
		/// acknowledged amounts.
		/// </summary>
		public static void EarnCoins(int eCoins)
		{
			if(NetworkManager.IsInstanceCreated() && NetworkManager.Instance.IsConnected)
			{				
				var msg = new NetworkMessage();
				msg.Command = eCoins.ToString();
				var msgStr = JsonSerialization.Serialize(msg);
				NetworkManager.Instance.Send("ecs",  msgStr, (string err, string message) =>
	            {
	                if (!string.IsNullOrEmpty(err))
					{
						Debug.LogError(err);	
					}
					else
					{
						PlayerProfile.Current.EarnedCoins += eCoins;
					}                
	            });
			}
		}
		
		/// <summary>
		/// Uses the same connection guard; EarnedCoins resets to zero only once the server has
		/// acknowledged the request.
		/// </summary>
		public static void ConsumeEarnedCoins()
		{
			if(NetworkManager.IsInstanceCreated() && NetworkManager.Instance.IsConnected)
			{
				NetworkManager.Instance.Send("cec",  null, (string err, string message) =>
	            {
	                if (!string.IsNullOrEmpty(err))
					{
						Debug.LogError(err);	
					}
					else
					{
						PlayerProfile.Current.EarnedCoins = 0;
					}                
	            });
			}
		}
		
		/// <summary>
		/// Sends no payload and forwards the unparsed reply to cb, which must not be null.
		/// </summary>
		public static void BuyChangeNickname(CallbackHandler cb)
		{						
			NetworkManager.Instance.Send("bcnn",  null, (string err, string message) =>
            {
                cb(err, message);
            });
		}
        /// <summary>
        /// pieceID goes in Command and pieceIndex in Payload; the response stays null on error or
        /// on an empty reply.
        /// </summary>
        public static void SellPiece(int pieceID, int pieceIndex, SellPieceCallback cb)
        {
            var msg = new NetworkMessage();
            msg.Command = pieceID.ToString();
            msg.Payload = pieceIndex.ToString();
            var msgStr = JsonSerialization.Serialize(msg);
            NetworkManager.Instance.Send("spi", msgStr, (string err, string message) =>
            {
                SellPieceResponse? response = null;				
                if (string.IsNullOrEmpty(err) && !string.IsNullOrEmpty(message)) {
					response = new SellPieceResponse();                
                	response = JsonSerialization.Deserialize<SellPieceResponse>(message);                    
                }
                cb(err, response);
            }
            );
        }
		
		/// <summary>
		/// Sends the artefact ID in Command; the response is null unless a non-empty reply arrived
		/// without error.
		/// </summary>
		public static void SellArtefact(int artefactID, SellArtefactCallback cb)
		{
            var msg = new NetworkMessage();
            msg.Command = artefactID.ToString();
            var msgStr = JsonSerialization.Serialize(msg);
            NetworkManager.Instance.Send("sar", msgStr, (string err, string message) =>
            {
                SellArtefactResponse? response = null;
                if (string.IsNullOrEmpty(err) && !string.IsNullOrEmpty(message))
                {
                    response = new SellArtefactResponse();
                    response = JsonSerialization.Deserialize<SellArtefactResponse>(message);
                }
                cb(err, response);
            }
            );
		}
		
		/// <summary>
		/// A reply of "not enough coins" leaves the response null while err may still be empty, so
		/// callers must check the response as well as err.
		/// </summary>
		public static void BuyPowerup(int powerupID, BuySellPowerupCallback cb)
		{
            var msg = new NetworkMessage();
			msg.Command  = powerupID.ToString();
			var msgStr = JsonSerialization.Serialize(msg);
			
            NetworkManager.Instance.Send("bpu", msgStr, (string err, string message)=>
            {
                BuySellPowerupResponse? response = null;
                if (string.IsNullOrEmpty(err) && !string.IsNullOrEmpty(message)&& message != "not enough coins") {

                    response = new BuySellPowerupResponse();
                    response = JsonSerialization.Deserialize<BuySellPowerupResponse>(message);					
                }
                cb(err, response);
            });
		}
		
        /// <summary>
        /// A "not enough coins" reply with no transport error is moved into err. Callers therefore
        /// see it as an error and get a zeroed response.
        /// </summary>
        public static void BuySlot(int newSlotID, PurchaseSlotCallback cb)
        {
			var msg = new NetworkMessage();
			msg.Command  = newSlotID.ToString();
			var msgStr = JsonSerialization.Serialize(msg);
			
            NetworkManager.Instance.Send("bus", msgStr, (string err, string message)=>
            {
                var response = new PurchaseSlotResponse();
                if (string.IsNullOrEmpty(err) && message != "not enough coins") {

                    response = JsonSerialization.Deserialize<PurchaseSlotResponse>(message);

                }
                else if (string.IsNullOrEmpty(err))
                    err = message;

                cb(err, response);
            });
        }
		
		/// <summary>
		/// The purchase ID is sent as Command text and the reply is forwarded unparsed.
		/// </summary>
		public static void BuyIapDone(string iapID, CallbackHandler cb)
		{
            var msg = new NetworkMessage();
			msg.Command  = iapID;
			var msgStr = JsonSerialization.Serialize(msg);
			
			NetworkManager.Instance.Send("biap", msgStr, (string err, string message)=>
            {
                cb(err, message);
            });
		}
		#endregion
		#region privates

		/// <summary>
		/// Caches the sibling NetworkObject and Unit plus the first CameraFollow in the scene;
		/// every action handler depends on these.
		/// </summary>
		private void Awake()
		{
			_networkObject = GetComponent<NetworkObject>();
			_unit = GetComponent<Unit>();
			_cameraBehaviour = FindObjectOfType<GamePlay.CameraFollow>();
		}
		
		/// <summary>
		/// Command holds the start vector as JSON and Target holds the destination. Unless the
		/// animator reports ladder idle, the unit is moved to the start point so the path begins
		/// where the sender's did. The pathfinder then computes the points.
		/// </summary>
		private void FindPathRPC(string serializedMsg)
		{
			var msg = JsonSerialization.Deserialize<NetworkMessage>(serializedMsg);
			var fromPos = JsonSerialization.Deserialize<SerializableVector>(msg.Command);
			var toPos = JsonSerialization.Deserialize<SerializableVector>(msg.Target);
			Vector3 netDestinationPoint = Vector3.zero;
			toPos.ToVector3(ref netDestinationPoint);
			Vector3 netStartFrom = Vector3.zero;
			fromPos.ToVector3(ref netStartFrom);
			if(!_unit.Animator.IsLadderIdle())
			{
					transform.position = netStartFrom; // set it to test path
			}
			
			
			
			_unit.PathFinder.FindPathPoints(netStartFrom, netDestinationPoint);

		}
		
		/// <summary>
		/// The argument is ignored. It follows the path last computed by FindPathRPC, so that call
		/// has to arrive first.
		/// </summary>
		private void FollowRemotePath(string destinationPoint)
		{
			_unit.GetController().FollowPath();
		}
		
		/// <summary>
		/// The payload is ignored; the check runs on the unit's own controller.
		/// </summary>
		private void CheckForSlime(string payload)
		{
			_unit.GetController().CheckForSlime();
		}
		
		/// <summary>
		/// Plants TNT at the decoded position and points the camera at the planted object.
		/// </summary>
		private void PlantTNT(string atStr)
		{			
			var atPos = JsonSerialization.Deserialize<SerializableVector>(atStr);
			var at = Vector3.zero;
			atPos.ToVector3(ref at);
			var plantedTNT = TNT.PlantTNT(at);
			
			_cameraBehaviour.trackedObject = plantedTNT;			
		}
		
		private void PickupTorch(string torchPos)
		{
			ChangeUnitToState(MovingObject.States.PickUpTorch, torchPos);
		}
		
		/// <summary>
		/// Each call adds another SuperPill component to the unit's GameObject.
		/// </summary>
		private void EatSuperpil()
		{
			_unit.gameObject.AddComponent<SuperPill>();
		}
		
		private void PullLever(string leverPos)
		{
			ChangeUnitToState(MovingObject.States.PullLever, leverPos);
		}
		
		private void SearchVase(string vasePos)
		{
			ChangeUnitToState(MovingObject.States.SearchVase, vasePos);
		}
		
		/// <summary>
		/// Looks up the prop at that exact world position and passes it to the new state. If no
		/// prop is found, it only logs and the unit keeps its state.
		/// </summary>
		private void ChangeUnitToState(MovingObject.States newState, string argPos)
		{
			var fromPos = JsonSerialization.Deserialize<SerializableVector>(argPos);
			var serializedPos = Vector3.zero;
			fromPos.ToVector3(ref serializedPos);
			var obj = Game.Instance.CurrentLevel.Props.GetAtWorldPos(serializedPos);
			if(obj != null) 
				_unit.Fsm.ChangeState(newState, obj);
			else
				Debug.Log("Failed to find prop on remote obj...");
		}
		
		/// <summary>
		/// Hands the prop at the position to the scene's MatchController, which is looked up by
		/// type on each call.
		/// </summary>
		private void CreateTreasure(string argPos)
		{
			var fromPos = JsonSerialization.Deserialize<SerializableVector>(argPos);
			var pos = Vector3.zero;
			fromPos.ToVector3(ref pos);
			var obj = Game.Instance.CurrentLevel.Props.GetAtWorldPos(pos);
			if(obj != null) 
				FindObjectOfType<BattleScene.MatchController>().CreateTreasure(obj);
			else
				Debug.Log("Failed to find prop on remote obj...");
		}
		
		/// <summary>
		/// Picks a target with GetClosest over all tiled objects instead of an exact lookup. The
		/// new slime's material alpha is set to 1.
		/// </summary>
		private void CreateSlime(string argPos)
		{
			var fromPos = JsonSerialization.Deserialize<SerializableVector>(argPos);
			var pos = Vector3.zero;
			fromPos.ToVector3(ref pos);
			var obj = MathExtensions.GetClosest<TiledObject>(pos, Game.Instance.CurrentLevel.AllTiledObjects);
			if(obj != null) {
				var go = Slime.Create(obj, null);
				go.SetMaterialAlpha(1f);
			}
			else
				Debug.Log("Failed to find prop on remote obj...");
		}
		
		/// <summary>
		/// The camera tracks the chosen object. A placeholder is planted with a filter that accepts
		/// wood tags, and the coroutine lights it one second later.
		/// </summary>
		private void Flame(string argPos)
		{
			var fromPos = JsonSerialization.Deserialize<SerializableVector>(argPos);
			var pos = Vector3.zero;
			fromPos.ToVector3(ref pos);
			var obj = MathExtensions.GetClosest<TiledObject>(pos, Game.Instance.CurrentLevel.AllTiledObjects);
			if(obj != null) {
				_cameraBehaviour.trackedObject = obj.transform;                

                var match = DestructiveTiledObject.Plant(obj, null, "FirePlaceHolder", (string tag) =>
                {
                    return Tags.IsWood(tag);
                }, false);
				StartCoroutine(FlameDelayed(1f, match));
			}
			else
				Debug.Log("Failed to find prop on remote obj...");
		}
		
		/// <summary>
		/// Lights the planted object after the wait only if it still compares non-null; in Unity a
		/// destroyed object compares equal to null, so this also covers destruction during the
		/// wait.
		/// </summary>
		private IEnumerator FlameDelayed(float seconds, GameObject matches) {
			yield return new WaitForSeconds(seconds);
			if(matches != null)
				Fire.Flame(matches);
			else
				Debug.Log("no matches found...");
		}
		
		/// <summary>
		/// Searches platforms rather than props. On a match the camera follows the platform and the
		/// unit jumps down toward its transform.
		/// </summary>
		private void JumpDown(string argPos)
		{
			var fromPos = JsonSerialization.Deserialize<SerializableVector>(argPos);
			var pos = Vector3.zero;
			fromPos.ToVector3(ref pos);
			var obj = Game.Instance.CurrentLevel.Platforms.GetAtWorldPos(pos);
			if(obj != null) {
				_cameraBehaviour.trackedObject = obj.transform;
				_unit.Fsm.ChangeState(MovingObject.States.JumpDown, obj.transform);
			}
			else
				Debug.Log("Failed to find prop on remote obj...");
		}
		
		/// <summary>
		/// Always creates a new trampoline at the position with no lookup, then sends the unit into
		/// JumpUp toward it.
		/// </summary>
		private void CreateTrampoline(string argPos)
		{
			var fromPos = JsonSerialization.Deserialize<SerializableVector>(argPos);
			var pos = Vector3.zero;
			fromPos.ToVector3(ref pos);
			var go = Trampoline.InstantiateAt(pos);
			
			_unit.Fsm.ChangeState(MovingObject.States.JumpUp, go.transform);			
		}
		
		/// <summary>
		/// Takes no argument; the ThrowWhip state is entered with a null target.
		/// </summary>
		private void ThrowWhip()
		{			
			_unit.Fsm.ChangeState(MovingObject.States.ThrowWhip, null);
		}
		#endregion
	}
}
