// Stand-in for the Soomla plug-in's StoreInventory: a purchase ends cancelled unless a test paid for it; balances stay on the device (PlayerPrefs).
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store
{
    public static class StoreInventory
    {
        static readonly HashSet<string> _paid = new HashSet<string>();

        // Only for tests: the next purchase of this item is paid.
        public static void PayNextPurchase(string itemId)
        {
            _paid.Add(itemId);
        }

        public static void BuyItem(string itemId)
        {
            PurchasableVirtualItem item = SoomlaStore.Items[itemId];
            bool paid = _paid.Remove(itemId);
            StoreEvents.Later(() => StoreEvents.OnMarketPurchaseStarted(item));
            StoreEvents.Later(() =>
            {
                if (paid)
                {
                    item.Give();
                    StoreEvents.OnMarketPurchase(item, string.Empty, new Dictionary<string, string>());
                }
                else
                    StoreEvents.OnMarketPurchaseCancelled(item);
            });
        }

        public static int GetItemBalance(string itemId)
        {
            return PlayerPrefs.GetInt("soomla.balance." + itemId);
        }

        public static void TakeItem(string itemId, int amount)
        {
            Give(itemId, -Mathf.Min(amount, GetItemBalance(itemId)));
        }

        internal static void Give(string itemId, int amount)
        {
            PlayerPrefs.SetInt("soomla.balance." + itemId, GetItemBalance(itemId) + amount);
        }
    }
}
