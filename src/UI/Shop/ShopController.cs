/*
 * Singleton for the shop scene that holds its pocket viewer, tab buttons and tabs. On Start, if
 * the profile has earned coins, it waits a quarter second, plays the pocket notification effect
 * with that count, and asks the server to consume them.
 */
using Common;
using UnityEngine;
using TiledObjects.MovingObjects;
using TiledObjects.MovingObjects.Controllers;
using LeopotamGroup.Network;
using Universal.Analytics;
using Universal.FX;
using Universal.Patterns;
using Universal.Sfx;
using System.Collections;
using UI;
using System.Collections.Generic;

namespace UI.Shop
{
    public class ShopController : SingletonBehaviour<ShopController>
    {
        public PocketViewer PocketViewer;
        public ShopScreenButtons ShopScreenButtons;
        public ShopTabs ShopTabs;

        IEnumerator Start()
        {
            if (PlayerProfile.Current.EarnedCoins > 0)
            {
                yield return Globals.Instance.QuarterSecWaiter;
                PocketViewer.PlayNotificationEffect(PlayerProfile.Current.EarnedCoins);
                UnitNetworkController.ConsumeEarnedCoins();
            }
        }
    }
}
