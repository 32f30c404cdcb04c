/*
 * Holds the shop's tab buttons and guards the shop against a lost connection. Awake registers
 * Current and finds the child buttons by name. Start logs the screen to analytics, then, unless
 * OfflineTest is set, subscribes to disconnects or returns to the main screen when offline. A
 * disconnect exits the shop unless the IAP tab is open or a video is playing. OnDisable
 * unsubscribes.
 */
using TiledObjects.MovingObjects.Controllers;
using Universal.Analytics;
using Universal.Patterns;
using Universal.Sfx;
using UnityEngine;
using LeopotamGroup.Network;
using GamePlay;
using Misc;

namespace UI.Shop
{
    public class ShopScreenButtons : MonoBehaviour
    {
        public static ShopScreenButtons Current = null;
        [HideInInspector]
        public ShopScreenButton ArtefactScreenButton;
        [HideInInspector]
        public ShopScreenButton PowerupsScreenButton;
        [HideInInspector]
        public ShopScreenButton IapScreenButton;
        public bool OfflineTest;

        void Awake()
        {
            Current = this;

            var shopButtons = this.transform.GetComponentsInChildren<ShopScreenButton>();
            // Names must match exactly, and a button that is missing leaves its field null.
            foreach (var button in shopButtons)
            {
                if (button.name == "ArtefactsButton")
                {
                    ArtefactScreenButton = button;
                }
                if (button.name == "PowerupsButton")
                {
                    PowerupsScreenButton = button;
                }
                if (button.name == "CoinsButton")
                {
                    IapScreenButton = button;
                }
            }
        }

        void OnDisable()
        {
            // It only unsubscribes when a NetworkManager instance exists.
            if (NetworkManager.IsInstanceCreated())
            {
                NetworkManager.Instance.OnNetworkDisconnectedEvent -= OnConnectionLost;
            }
        }

        void Start()
        {
            GoogleAnalyticsV4Extensions.LogScreen("Shop Screen");

            if (!OfflineTest)
            {
                if (NetworkManager.IsInstanceCreated() && NetworkManager.Instance.IsConnected)
                {
                    NetworkManager.Instance.OnNetworkDisconnectedEvent += OnConnectionLost;
                }
                else
                {
                    Game.BackToMainScreen();
                }
            }
        }

        void OnConnectionLost(string reason)
        {
            // Staying on the IAP tab or in a playing video lets those continue without a
            // connection.
            if (!ShopTabs.Current.IsIapScreenVisible() && !YoutubeManager.Instance.IsVideoPlaying)
            {
                Game.BackToMainScreen();
            }
            else
            {
                Debug.Log("Ignoring lost of connection for iap screen.");
            }
        }
    }
}
