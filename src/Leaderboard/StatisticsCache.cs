/*
 * Caches player statistics by nickname: construction requests the signed-in player's own entry,
 * GetTopTenStatistics requests one entry per top-ten score, and the indexer returns whatever has
 * arrived, or null otherwise.
 */
using UnityEngine;
using System.Collections.Generic;

using LeopotamGroup.Network;
using Player;
using TiledObjects.MovingObjects;
using Universal.Patterns;

namespace Leaderboard {
	public class StatisticsCache : System.IDisposable {
		Dictionary<string, Data.Statistics> _cachedStatistics = new Dictionary<string, Data.Statistics>();

		public StatisticsCache() {
			NetworkManager.Instance.GetStatistics(Credentials.Instance.DisplayName, (nm, statItem) => {
				_cachedStatistics[Credentials.Instance.DisplayName] = statItem;
			});
		}

		public void GetTopTenStatistics(UnitNetworkController.TopTen topTen, System.Action Done) {
			var count = 0;
			// An empty list produces no callbacks to count, so Done is called here directly.
			if (topTen.Scores.Count == 0) {
				if (Done != null) {
					Done();
				}
				return;
			}
			foreach (var item in topTen.Scores) {
				NetworkManager.Instance.GetStatistics(item.name, (nm, statItem) => {
					// Every answer counts, including failed ones, so Done fires once after all
					// requests have replied.
					count++;

					if (!string.IsNullOrEmpty(nm) && statItem!=null)
					{
						_cachedStatistics [nm] = statItem;
					}

					if (count == topTen.Scores.Count) {
						if (Done != null) {
							Done();
						}
					}
				});
			}
		}

		public void Dispose() {
			_cachedStatistics.Clear();
		}

		public Data.Statistics this[string nickname] {
			get {
				if (_cachedStatistics.ContainsKey(nickname)) {
					return _cachedStatistics[nickname];
				}
				return null;
			}
		}
	}
}
