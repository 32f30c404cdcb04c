using System;
using Common;
using Data;
using GamePlay;
using Leaderboard;
using LeopotamGroup.Network;
using NGUIExtensions;
using Player;
using TiledObjects.MovingObjects;
using UI.Shop;
using UnityEngine;
using Universal.Analytics;
using Universal.NGUI;
using Universal.Patterns;
using Debug = UnityEngine.Debug;

namespace Leaderboard {

	/// <summary>
	/// Handles the leaderboard data
	/// Note: Server updates leaderboard in windows which may delay the list from being updated. The best solution to this is to send the leaderboard after every gameplay
	/// </summary>
	public class Controller : SingletonBehaviour<Controller> {
		/// <summary>
		/// These must name sprites in the atlas of the tab buttons' UISprite. ActivateButton swaps
		/// between the two.
		/// </summary>
		private static string _itemActiveSpriteName = "item-placeholder-active";
		private static string _itemInActiveSpriteName = "item-placeholder-inactive";
		public TopTenPopulator TopTenPrizePopulator;
		public TopTenPopulator TopTenNonPrizePopulator;
		public UIEventTrigger GlobalButton;
		public UIEventTrigger CountryButton;
		public UIEventTrigger CityButton;
		public UserScoreVisualItem UserScoreVisualItemPrefab;
		public UserScoreVisualItem UserScoreVisualItemPrefabAr;
		public PrizeViewer PrizeViewer;

		/// <summary>
		/// This is the populator FillOnline fills. It starts as the non-prize one and changes only
		/// through ActivateLeaderboard.
		/// </summary>
		private TopTenPopulator _activeTopTenPopulator;

		public Controller() {
		}


		///<summary>
		//  Attach listerers to the events of the Object. Use this when attaching child objects values to events of the parent
		/// The prefix Attach denotes the passsive nature of the tasks as they dont store any user data that can be deteached later
		/// This attachment only happens once, while the object is active, unlike attachTemporary which reattaches events
		///</summary>
		private void AttachDelegates()
		{
			// Add appends, so each handler is attached once only because this runs solely from
			// OnAwake. DetachDelegates clears these lists.
			GlobalButton.onClick.Add (new EventDelegate (OnGlobalBtnTapped));
			CountryButton.onClick.Add (new EventDelegate(OnCountryBtnTapped));
			CityButton.onClick.Add (new EventDelegate(OnCityBtnTapped));
			var backBtn = UI.Shop.BackButton.Current;
			// Assigned, not added, so this replaces any handler the back button already had.
			backBtn.OnExitButtonTapped = ExitTapped;
		}

		///<summary>
		//  Remove the listener data at each event From the Object. use This to detach child objects values from events of the parent
		/// Since we attach each events only once, they have to be deteached. All Deteach functions should be called in the OnDestruct() to be safe
		///</summary>
		private void DetachDelegates()
		{
			GlobalButton.onClick.Clear();
			CountryButton.onClick.Clear();
			CityButton.onClick.Clear();
		}

		///<summary>
		//Checks if all the required fields are set 
		///</summary>
		private void AssertReferences () {
		}

		protected override void OnAwake () {
			AssertReferences();
			AttachDelegates();
			_activeTopTenPopulator = TopTenNonPrizePopulator;
		}

		protected override void OnDestruct() {
			DetachDelegates();
		}

		private void OnConnectionLost(string reason) {
			Debug.Log("Connection lost " + reason);
			Game.BackToMainScreen();
		}

		/// <summary>
		/// Start subscribes only when connected. Removing a handler that was never added has no
		/// effect.
		/// </summary>
		private void OnDisable() {
			if (NetworkManager.IsInstanceCreated()) {
				NetworkManager.Instance.OnNetworkDisconnectedEvent -= OnConnectionLost;
			}
		}

		// Use this for initialization
		void Start () {

			GoogleAnalyticsV4Extensions.LogScreen("Leaderboard Screen");
			if (NetworkManager.IsInstanceCreated() && NetworkManager.Instance.IsConnected) {
				// Disconnect handling is registered only in this branch. Without a connection the
				// screen is left at once.
				NetworkManager.Instance.OnNetworkDisconnectedEvent += OnConnectionLost;
				ActivateLeaderboard(TopTenNonPrizePopulator);

				// The screen starts fully covered and fades out over half a second. The global
				// list is requested from the fade callback.
				ScreenFader.Instance().FadeValue = 1.0f;
				ScreenFader.Instance().Fade(1f, 0f, 0.5f, () => {
					FillOnline(UnitNetworkController.LeaderboardType.Global, null);
				});
			} else {
				Debug.Log("Not connected.....");
				Game.BackToMainScreen();
			}
		}

		private void FillOnline(UnitNetworkController.LeaderboardType leaderboardType, Action OnDone) {
			_activeTopTenPopulator.ScoresViewer.FillOnline(leaderboardType,
				UILocalizeRtlSupport.IsRtl() ? UserScoreVisualItemPrefabAr : UserScoreVisualItemPrefab, OnDone);
		}

		/// <summary>
		/// Both scrollers are hidden first. The prize viewer is shown only while the prize
		/// populator's GameObject is active.
		/// </summary>
		private void ActivateLeaderboard(TopTenPopulator populator) {
			TopTenNonPrizePopulator.Scroller.gameObject.SetActive(false);
			TopTenPrizePopulator.Scroller.gameObject.SetActive(false);
			_activeTopTenPopulator = populator;
			_activeTopTenPopulator.gameObject.SetActive(true);
			PrizeViewer.gameObject.SetActive(TopTenPrizePopulator.gameObject.activeSelf);
		}

		private void ActivateButton(UIEventTrigger button) {
			GlobalButton.GetComponent<UISprite>().spriteName = _itemInActiveSpriteName;
			CityButton.GetComponent<UISprite>().spriteName = _itemInActiveSpriteName;
			CountryButton.GetComponent<UISprite>().spriteName = _itemInActiveSpriteName;
			button.GetComponent<UISprite>().spriteName = _itemActiveSpriteName;
		}

		private void ActivateSuitablePopulator() {
			// Current may be null. The prize list needs a competition that is both present and
			// active.
			if (Data.CompetitionData.Current != null && Data.CompetitionData.Current.Active) {
				ActivateLeaderboard(TopTenPrizePopulator);
			}
			else {
				ActivateLeaderboard(TopTenNonPrizePopulator);
			}

		}
		#region Listeners

		private void OnGlobalBtnTapped () {
			// The lock is released only by FillOnline's completion callback, so taps while a list
			// loads are dropped. If that callback never runs, the tabs and exit stay locked.
			if (!Globals.Instance.UILocked) {
				Globals.Instance.UILocked = true;
				ActivateButton(GlobalButton);
				ActivateLeaderboard(TopTenNonPrizePopulator);
				FillOnline(UnitNetworkController.LeaderboardType.Global, () => {
					Globals.Instance.UILocked = false;
				});
			}
			else {
				Debug.Log("Reject fast taps...");
			}
		}

		private void OnCountryBtnTapped() {
			if (!Globals.Instance.UILocked) {
				Globals.Instance.UILocked = true;
				ActivateButton(CountryButton);
				ActivateLeaderboard(TopTenNonPrizePopulator);
				FillOnline(UnitNetworkController.LeaderboardType.Country, () => {
					Globals.Instance.UILocked = false;
				});
			}
			else {
				Debug.Log("Reject fast taps...");
			}
		}
		private void OnCityBtnTapped () {
			if (!Globals.Instance.UILocked) {
				Globals.Instance.UILocked = true;
				ActivateButton(CityButton);
				// Only the city tab may switch to the prize leaderboard.
				ActivateSuitablePopulator();
				FillOnline(UnitNetworkController.LeaderboardType.City, ()=> {Globals.Instance.UILocked = false;});
			}
			else {
				Debug.Log("Reject fast taps...");
			}

		}

		void ExitTapped()
		{
			if (!Globals.Instance.UILocked) {
				Game.BackToMainScreen();
			}
		}

		private void Update() {
			if (!Globals.Instance.UILocked) {
				// On Android the back button arrives as Escape.
				if (Input.GetKeyDown(KeyCode.Escape)) {
					ExitTapped();
				}
			}
		}
		#endregion
	}
}
