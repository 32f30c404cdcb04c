// Stand-in for the Soomla plug-in's SoomlaStore: keeps the items of the game's store; a restore finds nothing paid.
using System.Collections.Generic;

namespace Soomla.Store
{
    public static class SoomlaStore
    {
        internal static readonly Dictionary<string, PurchasableVirtualItem> Items = new Dictionary<string, PurchasableVirtualItem>();

        public static void Initialize(IStoreAssets storeAssets)
        {
            Items.Clear();
            foreach (PurchasableVirtualItem item in storeAssets.GetItems())
                Items[item.ItemId] = item;
        }

        public static void RestoreTransactions()
        {
            StoreEvents.Later(() => StoreEvents.OnRestoreTransactionsStarted());
            StoreEvents.Later(() => StoreEvents.OnRestoreTransactionsFinished(false));
        }
    }
}
