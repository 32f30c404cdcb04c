using System;
using Data;
using Soomla.Store;

namespace Shop
{
	// The billing store: a coins pack for each IapItem that gains coins, a single item for the others.
	public class IapItemsStore : IStoreAssets
	{
		const string CoinsCurrencyID = "coins";

		public PurchasableVirtualItem[] GetItems()
		{
			return Array.ConvertAll(ItemsCollection.IapItems, it => it.CoinsGained > 0
				? new VirtualCurrencyPack(it.Name, it.ID, it.CoinsGained, CoinsCurrencyID)
				: new PurchasableVirtualItem(it.Name, it.ID));
		}

		public static int GetVirtualCurrencyBalance()
		{
			return StoreInventory.GetItemBalance(CoinsCurrencyID);
		}

		public static void ResetVirtualCurrencyBalance()
		{
			StoreInventory.TakeItem(CoinsCurrencyID, GetVirtualCurrencyBalance());
		}
	}
}
