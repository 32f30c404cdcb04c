using System;
using Data;
using TiledObjects.MovingObjects;
using UnityEngine;

namespace Leaderboard {
	/// <summary>
	/// Represents an Logical User score item shown in UserScoresViewer which holds the actual ui elements representing the data
	/// </summary>
	public class UserScoreVisualItem : MonoBehaviour {
		private const string _inactiveSpriteName = "user_info";
		private const string _activeSpriteName = "Player_profile_info";
		public UISprite RankIcon;
		public UILabel RankText;
		public UILabel UserName;
		public UILabel Score;
		public UILabel NoWins;
		public UILabel NoLoses;
		public UILabel NoRetreats;
		public UILabel NoArtefactsPieces;
		public float DeselectedHeight;
		public float SelectedHeight;
		public Transform StatisticsRoot;

		UIToggle toggle;
		Color originalTextColor;
		public Action<UserScoreVisualItem,bool> OnItemselected;


		/// <summary>
		/// Sets the visual data for this item
		/// </summary>
		/// <param name="userRank">User rank.</param>
		/// <param name="userName">User name.</param>
		/// <param name="score">Score.</param>
		public void Set(int userRank, string userName, float score) {
			RankText.text = userRank.ToString();
			UserName.text = userName;
			// Two decimals using the current culture's separator, e.g. 12.5 becomes "12.50".
			Score.text = string.Format("{0:f2}", score);
			// Also renames the GameObject, so the hierarchy shows the user name.
			this.name = userName;
		}

		void ResolveRefs() {
			toggle = GetComponent<UIToggle>();
			// Captured before any selection, so SetSelected(false) can restore it.
			originalTextColor = RankText.color;
		}

		void AttachDelegates() {
			// Cleared first so OnChange is the only handler, even if the prefab came with others.
			toggle.onChange.Clear();
			toggle.onChange.Add(new EventDelegate(OnChange));
		}

		void Awake() {
			ResolveRefs();
			AttachDelegates();
		}

		void OnChange() {
			SetSelected(toggle.value);
		}

		public void SetSelected(bool value) {
			RankText.color = value ? Color.white : originalTextColor;
			UserName.color = RankText.color;
			Score.color = UserName.color;
			RankIcon.color = UserName.color;

		    if (OnItemselected != null) {
		        OnItemselected(this, value);
		    }
		}

		public void ShowStatistics(bool show, Statistics statistics) {
			// emsure atleast deactivate all children
			if (!show) {
				StatisticsRoot.gameObject.SetActive(show);
			}

			if (statistics != null) {
				// activate only if there's statistics
				StatisticsRoot.gameObject.SetActive(show);
				NoWins.text = statistics.NoWins.ToString();
				NoLoses.text = statistics.NoLoses.ToString();
				NoRetreats.text = statistics.NoRetreats.ToString();
				NoArtefactsPieces.text = statistics.NoPieces.ToString();
			}
		}

		public float ActiveHeight {
			get {
				// This follows whether the statistics are shown, not the toggle state.
				return StatisticsRoot.gameObject.activeSelf ? SelectedHeight : DeselectedHeight;
			}
		}
	}
}
