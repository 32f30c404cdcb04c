/*
 * Shows a countdown to the current competition's end: Awake parses the end date once, then Start
 * draws the remaining time and redraws it every second until OnDestroy cancels the repeat.
 */
using UnityEngine;
using System;

namespace Leaderboard {
	public class PrizeViewer : MonoBehaviour {
		DateTime _competitionEndDate;
		TimeSpan _diffDate;
		public UILabel RemainingTime;
		public UILabel Title;

		public PrizeViewer () {
		}

		private void AssertReferences () {
		}

		private void GrabEndDate () {
			var endDate = Data.CompetitionData.Current.EndDate;
			var components = endDate.Split ('/');
			// Split on '/' and read as day, month, year; the countdown targets midnight at the
			// start of that day.
			_competitionEndDate = new DateTime (int.Parse (components [2]), int.Parse (components [1]), int.Parse (components [0]));
	    }

	    void Awake() {
			GrabEndDate ();
	    }

		// Use this for initialization
	    void Start () {
			UpdateRemainingTime ();
			InvokeRepeating ("UpdateRemainingTime", 1.0f, 1.0f);
	    }

	    void UpdateRemainingTime () {
			this._diffDate = this._competitionEndDate - DateTime.Now;
			// Past the end the difference is clamped to zero; under one day the days field is
			// dropped.
			if (this._diffDate < TimeSpan.Zero)
				this._diffDate = TimeSpan.Zero;
			//display in days unless it's over
			if (this._diffDate.Days > 0) {
				this.RemainingTime.text = String.Format ("{0}d : {1}h : {2}m : {3}s",
				this._diffDate.Days, this._diffDate.Hours, this._diffDate.Minutes, this._diffDate.Seconds);
			}
			else {
				this.RemainingTime.text = String.Format ("{0}h : {1}m : {2}s",
				this._diffDate.Hours, this._diffDate.Minutes, this._diffDate.Seconds);
			}
		}

		private void OnDestroy() {
		    CancelInvoke();
		}
	}
}
