/*
 * Shows a leaderboard popup: the top-ten scores plus the local player's own rank, built into a
 * grid one row per frame. FillOnline either reuses results cached per leaderboard type or requests
 * the top ten from UnitNetworkController. If the player's display name is not in that list, it
 * also requests their rank. It then caches the pair, populates the grid, makes the popup visible
 * and calls OnDone. GradualPopulate adds the rows, lays out the grid and opens statistics on the
 * first row. Selecting a row later opens its statistics, closes the others and restacks every row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TiledObjects.MovingObjects;
using Universal.NGUI;
using Universal.Patterns;
using Common;
using Player;
using Debug = UnityEngine.Debug;
using TopTen = TiledObjects.MovingObjects.UnitNetworkController.TopTen;
using GetRankResponse = TiledObjects.MovingObjects.UnitNetworkController.GetRankResponse;
using LeaderboardType = TiledObjects.MovingObjects.UnitNetworkController.LeaderboardType;
using UserScore = TiledObjects.MovingObjects.UnitNetworkController.UserScore;

namespace Leaderboard
{
    public partial class UserScoresViewer : MonoBehaviour
    {
        private UIGrid _grid = null;
        private GridExtensions _gridExtensions = null;
        /// <summary>
        /// Sprite on the nearest UIWidgetContainer above this object's parent; its alpha is raised
        /// to 1 only after results are ready, so the popup appears already filled.
        /// </summary>
        private UISprite _popupWindow = null;
        private List<UserScoreVisualItem> _items = new List<UserScoreVisualItem>();
        private TopTen _topTen;
        private GetRankResponse _myRank;
        /// <summary>
        /// Keyed by leaderboard type and written only after a fetch fully succeeds. A hit lets
        /// FillOnline skip the network and the loading indicator entirely.
        /// </summary>
        private Dictionary<LeaderboardType, TopTenResponseCouple> _cachedResults = new Dictionary<LeaderboardType, TopTenResponseCouple>();
        /// <summary>
        /// Created lazily on the first successful top-ten fetch and disposed in OnDestroy. While it
        /// is null, GradualPopulate shows no first-row statistics.
        /// </summary>
        private StatisticsCache _statisticsCache = null;

        void Awake()
        {
            _grid = GetComponent<UIGrid>();
            _gridExtensions = GetComponent<GridExtensions>();
            _popupWindow = NGUITools.FindInParents<UIWidgetContainer>(transform.parent).GetComponent<UISprite>();
        }

        void OnDestroy()
        {
            _cachedResults.Clear();
            if (_statisticsCache != null)
            {
                _statisticsCache.Dispose();
            }
        }
        /// <summary>
        /// Fills the grid with ten made-up scores, testName0 to testName9 scoring 200 down to 191,
        /// and a rank of 1000. Because "sampleUser" is not among them, an eleventh row is appended
        /// showing rank 1001.
        /// </summary>
        public void FakePopulate(UserScoreVisualItem UserScoreVisualItemPrefab)
        {
            var fakeTopten = new TopTen();
            fakeTopten.Scores = new List<UserScore>();
            for (int i = 0; i < 10; i++)
            {
                var fakeScore = new UserScore();
                fakeScore.name = "testName" + i;
                fakeScore.score = 200 - i;
                fakeTopten.Scores.Add(fakeScore);
            }

            GetRankResponse fakeRank = new GetRankResponse();
            fakeRank.rank = 1000;

            Populate(fakeTopten, fakeRank, "sampleUser", UserScoreVisualItemPrefab);
        }

        public void FillOnline(LeaderboardType leaderboardType, UserScoreVisualItem UserScoreVisualItemPrefab, Action OnDone)
        {
            // Cache hit: the grid is filled from the stored pair, and OnDone runs synchronously
            // before FillOnline returns.
            if (_cachedResults.ContainsKey(leaderboardType))
            {
                _topTen = _cachedResults[leaderboardType].TopTen;
                Populate(_topTen, _cachedResults[leaderboardType].Rank, SingletonBehaviour<Credentials>.Instance.DisplayName, UserScoreVisualItemPrefab);
                _popupWindow.alpha = 1f;
                if (OnDone != null)
                {
                    OnDone();
                }
            }
            else
            {
                // The indicator is shown before the request and hidden only on the success paths
                // below.
                LoadingIndicator.Instance().Visible = true;
                UnitNetworkController.GetTopTen(leaderboardType, (string err, TopTen? topTenResponse) =>
                {
                    if (string.IsNullOrEmpty(err))
                    {
                        _topTen = (TopTen)topTenResponse;
                        TopTenResponseCouple newCachedCouple = new TopTenResponseCouple();
                        newCachedCouple.TopTen = _topTen;

                        if (_statisticsCache == null)
                        {
                            _statisticsCache = new StatisticsCache();
                        }

                        // Statistics for the top-ten players are requested with no callback; the
                        // cache is later indexed by each row's user name.
                        _statisticsCache.GetTopTenStatistics(_topTen, null);

                        // The local player is matched by exact display-name equality against each
                        // score's name; -1 means they are outside the top ten.
                        int indOfMe = _topTen.Scores.FindIndex((UserScore scoreItem) => { return (scoreItem.name == SingletonBehaviour<Credentials>.Instance.DisplayName); });
                        if (indOfMe == -1)
                        {
                            // Second request, made only when the player is outside the top ten, so
                            // their own row can be appended with their rank and score.
                            UnitNetworkController.GetRank(leaderboardType, (string err2, GetRankResponse? getRankResponse) =>
                            {
                                // Both an empty error and a present response are required before
                                // the pair is cached. Otherwise nothing is cached, OnDone never
                                // runs and the game returns to the main screen.
                                if (string.IsNullOrEmpty(err2) && getRankResponse.HasValue)
                                {
                                    _myRank = (GetRankResponse)getRankResponse;
                                    newCachedCouple.Rank = _myRank;
                                    _cachedResults[leaderboardType] = newCachedCouple;
                                    Populate(_topTen, _myRank, SingletonBehaviour<Credentials>.Instance.DisplayName, UserScoreVisualItemPrefab);
                                    _popupWindow.alpha = 1f;
                                    // Hidden after a one-second delay here, whereas the
                                    // top-ten-only path below hides it at once.
                                    LoadingIndicator.Instance().SetHiddenDelayed(1f);

                                    if (OnDone != null)
                                    {
                                        OnDone();
                                    }
                                }
                                else
                                {
                                    if (!string.IsNullOrEmpty(err2))
                                    {
                                        Debug.LogError(err2);
                                    }
                                    else
                                    {
                                        Debug.Log("null GetRankResponse...");
                                    }
                                    GamePlay.Game.BackToMainScreen();
                                }
                            });
                        }
                        else
                        {
                            // No rank is needed because the player already appears in the list.
                            // GradualPopulate only reads the rank when the player is missing.
                            newCachedCouple.Rank = null;
                            _cachedResults[leaderboardType] = newCachedCouple;
                            Populate(_topTen, null, SingletonBehaviour<Credentials>.Instance.DisplayName, UserScoreVisualItemPrefab);
                            _popupWindow.alpha = 1f;
                            LoadingIndicator.Instance().Visible = false;
                            if (OnDone != null)
                            {
                                OnDone();
                            }
                        }
                    }
                    else
                    {
                        // A failed top-ten request caches nothing and skips OnDone, leaving the
                        // next FillOnline call to fetch again.
                        GamePlay.Game.BackToMainScreen();
                    }
                });
            }
        }

        /// <summary>
        /// Cached result for one leaderboard type; Rank stays null when the local player was
        /// already in the top ten.
        /// </summary>
        struct TopTenResponseCouple
        {
            public TopTen TopTen;
            public GetRankResponse? Rank;
        }

        /// <summary>
        /// Returns immediately; rows are added over the following frames by the coroutine.
        /// </summary>
        public void Populate(TopTen topTen, GetRankResponse? rankInfo, string userName, UserScoreVisualItem UserScoreVisualItemPrefab)
        {
            StartCoroutine(GradualPopulate(topTen, rankInfo, userName, UserScoreVisualItemPrefab));
        }

        private IEnumerator GradualPopulate(TopTen topTen, GetRankResponse? rankInfo, string userName, UserScoreVisualItem UserScoreVisualItemPrefab)
        {
            bool amIInTopScores = false;
            // Displayed ranks are 1-based, while grid slots are 0-based, hence order - 1 below.
            int order = 1;
            UserScoreVisualItem item;
            foreach (UserScore us in topTen.Scores)
            {
                if (us.name == userName)
                {
                    amIInTopScores = true;
                }
                item = AddScoreItemAt(order -1, UserScoreVisualItemPrefab);
                item.Set(order, us.name, us.score);
                order++;
                // Yields after each row, so ten scores take ten frames to appear.
                yield return null;
            }
            if (!amIInTopScores)
            {
                if (rankInfo.HasValue)
                {
                    // The player's row goes in the slot right after the last top-ten row, e.g.
                    // slot 10 for a full list.
                    item = AddScoreItemAt(topTen.Scores.Count, UserScoreVisualItemPrefab);
                    GetRankResponse rank = (GetRankResponse)rankInfo;
                    // The displayed rank is the response's rank plus one: a rank of 1000 shows as
                    // 1001.
                    item.Set(rank.rank+1, userName, rank.score);
                }
                else
                {
                    Debug.Log("null GetRankResponse...");
                }
            }
            // The grid is laid out first and positions are marked a frame later, so MarkPositions
            // reads the repositioned layout.
            _grid.Reposition();
            yield return null;
            _gridExtensions.MarkPositions();
            if (_statisticsCache != null)
            {
                // Statistics are looked up by the first row's displayed user name.
                _items[0].ShowStatistics(true, _statisticsCache[_items[0].UserName.text]);
            }
        }

        private void OnItemSelected(UserScoreVisualItem selectedItem, bool isSelected)
        {
            // The UILocked flag blocks re-entry and other locked UI while the rows are rebuilt.
            // Deselect events are ignored.
            if (!SingletonBehaviour<Globals>.Instance.UILocked && isSelected)
            {
                SingletonBehaviour<Globals>.Instance.UILocked = true;
                selectedItem.ShowStatistics(true, _statisticsCache[selectedItem.UserName.text]);
                Vector3 pos = Vector3.zero;
                // Rows are restacked top-down from zero. Each row moves the next down by its
                // ActiveHeight minus 8, so neighbours overlap by 8 units: heights 60 and 120 give
                // y positions 0, -52 and -164.
                foreach (UserScoreVisualItem item in _items)
                {
                    if (item != selectedItem)
                    {
                        item.ShowStatistics(false, null);
                    }
                    item.transform.localPosition = pos;
                    pos.y -= ((item.ActiveHeight - 8));
                }
                SingletonBehaviour<Globals>.Instance.UILocked = false;
            }
        }
    }
}
