// Stand-in for the Soomla plug-in's StoreEvents: the store's events reach the game on the next frame, as the plug-in's native callbacks do.
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store
{
    public class StoreEvents : MonoBehaviour
    {
        public delegate void Action();

        public static System.Action<PurchasableVirtualItem> OnMarketPurchaseStarted = delegate { };
        public static System.Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase = delegate { };
        public static System.Action<PurchasableVirtualItem> OnMarketPurchaseCancelled = delegate { };
        public static System.Action<int> OnUnexpectedStoreError = delegate { };
        public static Action OnBillingNotSupported = delegate { };
        public static Action OnBillingSupported = delegate { };
        public static Action OnRestoreTransactionsStarted = delegate { };
        public static System.Action<bool> OnRestoreTransactionsFinished = delegate { };

        static readonly Queue<System.Action> _pending = new Queue<System.Action>();
        static StoreEvents _instance;

        internal static void Later(System.Action raise)
        {
            if (_instance == null)
            {
                _pending.Clear();
                GameObject go = new GameObject("StoreEvents");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<StoreEvents>();
            }
            _pending.Enqueue(raise);
        }

        void Update()
        {
            while (_pending.Count > 0)
                _pending.Dequeue()();
        }
    }
}
