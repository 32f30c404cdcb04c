/*
 * Holds the panel, scroll view and score viewer of one leaderboard list.
 */
using UnityEngine;

namespace Leaderboard {
	public class TopTenPopulator : MonoBehaviour {
		public UIPanel Panel;
		public UIScrollView Scroller;
		public UserScoresViewer ScoresViewer;

		#region Unity Calls
		void Awake() {

		}
		#endregion
	}
}
