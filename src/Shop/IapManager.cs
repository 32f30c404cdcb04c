/*
 * Connects Soomla store events to the game server and the UI. Start registers handlers on
 * StoreEvents, fills a success table keyed by item ID, and then initializes the store. A market
 * purchase first raises PurchaseStarted, which shows the loading indicator. It then raises either
 * PurchaseSucceeded or PurchaseFailed; PurchaseSucceeded dispatches to a coins, nickname or
 * unit-unlock handler and then raises OnPurchaseSucceeded. Server work goes through a
 * NetworkManager reconnect and then UnitNetworkController, and the static Verify methods push
 * items still held in the local store balance to the server.
 */
using System;
using Common;
using Data;
using LeopotamGroup.FX;
using LeopotamGroup.Network;
using Soomla.Store;
using Soomla;
using TiledObjects.MovingObjects;
using Universal.Analytics;
using UnityEngine;
using Universal.NGUI;
using System.Collections.Generic;
using Universal.Patterns;
using Debug = UnityEngine.Debug;

namespace Shop
{
	public class IapManager : SingletonBehaviour<IapManager>
    {
		
		/// <summary>
		/// Public hooks default to no-op lambdas so they can be invoked without a null check;
		/// ClearRegisterers resets five of them back to no-ops.
		/// </summary>
		public Action OnChangeNamePurchaseSucceeded = () => {};     
		public Action<PurchasableVirtualItem> OnUnlockUnitSucceeded = (a) => {};
		public Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnPurchaseSucceeded = (a, b, c) => {};
		public Action<int> OnStoreError = (a) => {};
		public Action<PurchasableVirtualItem> OnPurchaseFailed = (a) => {};
		
		public Action<PurchasableVirtualItem> OnPurchaseStarted = (a) => {};
		public StoreEvents.Action OnRestoreTransactionsStarted = () => {};
		public Action<bool> OnRestoreTransactionsEnded = (a) => {};
       
		/// <summary>
		/// False until the store raises OnBillingSupported; each billing-support event overwrites
		/// it.
		/// </summary>
		public bool IsBillingAllowed { get; private set; }
        
        /// <summary>
        /// Reverses Start's setup: replaces the listed hooks with no-ops, unsubscribes every
        /// StoreEvents handler added in RegisterStoreEvents, and empties the success table. Runs
        /// from OnDestruct.
        /// </summary>
        public void ClearRegisterers()
        {
            OnPurchaseSucceeded = (a, b, c) => {};
            OnPurchaseFailed = (a) => {};
            OnStoreError = (a) => {};
            OnRestoreTransactionsStarted = () => {};
            OnRestoreTransactionsEnded = (a) => {};
           
            StoreEvents.OnMarketPurchaseStarted -= PurchaseStarted;
            StoreEvents.OnMarketPurchase -= PurchaseSucceeded;
            StoreEvents.OnMarketPurchaseCancelled -= PurchaseFailed;
            StoreEvents.OnUnexpectedStoreError -= StoreError;
            StoreEvents.OnBillingNotSupported -= BillingNotSupported;
            StoreEvents.OnBillingSupported -= BillingSupported;
            StoreEvents.OnRestoreTransactionsStarted -= RestoreTransactionsStarted;
            StoreEvents.OnRestoreTransactionsFinished -= RestoreTransactionedEnded;
            _successfulPurchasesCallbacks.Clear();
        }
       
        void PurchaseFailed(PurchasableVirtualItem item)
        {
			Debug.LogError("Failed" + item.Name);
			GoogleAnalyticsV4Extensions.LogEvent("Shop", "Buy Attempt Failure", item.Name, 1);
			
			// IapsGrid disconnects before calling BuyItem, so the connection is restored here;
			// OnPurchaseFailed is raised after the reconnect attempt whether or not it succeeded.
			NetworkManager.Instance.ReConnect((reconnectErr, reconnectData) =>
			{
				if(!string.IsNullOrEmpty(reconnectErr))
				{
					Debug.LogError(reconnectErr);
				}
				
				LoadingIndicator.Instance().Visible = false;
				OnPurchaseFailed(item);
			});

        }
        void PurchaseStarted(PurchasableVirtualItem item)
        {
			Debug.Log("Started" + item.Name);
			// Shown here and hidden by the failure, store-error, coins and nickname paths.
			LoadingIndicator.Instance().Visible = true;
			OnPurchaseStarted(item);
        }

        /// <summary>
        /// Coins handler: finds the IapItem for the purchase, reconnects, and asks the server to
        /// add that pack's CoinsGained.
        /// </summary>
        static void CoinsPackItemPurchaseSucceeded(PurchasableVirtualItem item, string payload, Dictionary<string, string> extra)
        {
			Debug.Log("Succeeded: "+item.Name);
			
			GoogleAnalyticsV4Extensions.LogEvent("Shop", "Buy Attempt Success", item.Name, 1);			
			Debug.Log("Virtual Currency Balance = "+ IapItemsStore.GetVirtualCurrencyBalance());

			SoundManager.Instance.PlayCoinsSound();
			
			// Matches the purchased ItemId against IapItem.ID; with no match, no server call is
			// made and only the indicator is hidden.
			IapItem foundItem = System.Array.Find(ItemsCollection.IapItems, it => it.ID == item.ItemId);
			if(foundItem != null)
			{
				NetworkManager.Instance.ReConnect((reconnectErr, reconnectData) =>
				{
					if(string.IsNullOrEmpty(reconnectErr))
					{
						UnitNetworkController.AddCoins(foundItem.CoinsGained,
						(err, data) =>
						{
							if(string.IsNullOrEmpty(err))
							{
								Debug.Log("res = "+data);
								// The server's total replaces the local profile value. The local
								// store balance is then reset, because VerifyCoinsOnServer credits
								// any positive local balance to the server.
								PlayerProfile.Current.Coins = data.Value.coins;
								IapItemsStore.ResetVirtualCurrencyBalance();
                               
								UI.Shop.CoinsButton.Current.UpdateValue();
							}

							LoadingIndicator.Instance().Visible = false;
						});
					}
					else
					{
						Debug.LogError(reconnectErr);
						LoadingIndicator.Instance().Visible = false;
					}
				});
			}
			else
			{
				Debug.LogError("FATAL! Unable to find item of ID = " + item.ItemId);
				LoadingIndicator.Instance().Visible = false;
			}
        }
       /// <summary>
       /// Nickname handler: records the purchase on the server. OnChangeNamePurchaseSucceeded runs
       /// after the server reply whatever err holds, but not when the reconnect fails.
       /// </summary>
       void ChangeNickNamePurchaseSucceeded(PurchasableVirtualItem item, string payload, Dictionary<string, string> extra)
        {
            Debug.Log("Succeeded: " + item.Name);
            GoogleAnalyticsV4Extensions.LogEvent("Player Info", "Buy Change Nickname Succeeded", item.Name, 1);
            NetworkManager.Instance.ReConnect((reconnectErr, reconnectData) =>
            {
                if (string.IsNullOrEmpty(reconnectErr))
                {
                    UnitNetworkController.BuyChangeNickname((err, data) =>
                    {
                        if (string.IsNullOrEmpty(err))
                        {
                            Debug.Log("res = " + data);
                        }
                       
                        LoadingIndicator.Instance().Visible = false;
                        if (OnChangeNamePurchaseSucceeded != null)
                        {
                            OnChangeNamePurchaseSucceeded();
                        }
                       
                    });
                }
                else
                {
                    Debug.LogError(reconnectErr);
                    LoadingIndicator.Instance().Visible = false;
                }

            });
        }
        /// <summary>
        /// Only forwards the item to OnUnlockUnitSucceeded; FinalizeUnitUnlockOnServer does the
        /// server unlock and removes the item from the local inventory.
        /// </summary>
        void UnlockCharacterPurchaseSucceeded(PurchasableVirtualItem item, string payload, Dictionary<string, string> extra)
        {
            if (OnUnlockUnitSucceeded != null)
            {
                OnUnlockUnitSucceeded(item);
            }
        }
        void PurchaseSucceeded(PurchasableVirtualItem item, string payload, Dictionary<string, string> extra)
        {
            // Dispatches on item ID to the handler registered in RegisterStoreEvents; an ID with
            // no entry makes the dictionary indexer throw KeyNotFoundException, so
            // OnPurchaseSucceeded is not raised.
            _successfulPurchasesCallbacks[item.ID](item, payload, extra);
            OnPurchaseSucceeded(item, payload, extra);
        }
		
		/// <summary>
		/// Credits any coins left in the local store balance to the player on the server.
		/// </summary>
		public static void VerifyCoinsOnServer(Action<bool> OnDone)
		{
			LoadingIndicator.Instance().Visible = true;
			
			// Example: a local balance of 300 leads to AddCoins(300), and on success the profile
			// takes the server's coin total and OnDone(true) runs. A balance of 0 or less skips
			// the server.
			int reminantCoins = IapItemsStore.GetVirtualCurrencyBalance();
			if(reminantCoins > 0)
			{
				Debug.Log("remenants = " + reminantCoins);
				
				NetworkManager.Instance.ReConnect((reconnectErr, reconnectData) =>
				{
					if(string.IsNullOrEmpty(reconnectErr))
					{
						UnitNetworkController.AddCoins(reminantCoins,
						(err, data) =>
						{
							if(string.IsNullOrEmpty(err))
							{
								PlayerProfile.Current.Coins = data.Value.coins;
								IapItemsStore.ResetVirtualCurrencyBalance();
								LoadingIndicator.Instance().Visible = false;
								OnDone(true);
							}
						});
					}
					else
					{
						LoadingIndicator.Instance().Visible = false;
						OnDone(false);
						Debug.LogError(reconnectErr);
					}
				});
			}
			else
			{
				IapItemsStore.ResetVirtualCurrencyBalance();
				OnDone(true);
			}
		}

		/// <summary>
		/// Maps the IapItem ID to a unit ID and unlocks that unit on the server. It then takes one
		/// copy of the item out of the local Soomla inventory, so VerifyUnitOnServer no longer
		/// treats it as pending.
		/// </summary>
		public static void FinalizeUnitUnlockOnServer (string unitIapItemID, Action<bool> OnDone)
		{

			NetworkManager.Instance.ReConnect((reconnectErr, reconnectData) =>
            {
                if (string.IsNullOrEmpty(reconnectErr))
				{
					int unitID = ItemsCollectionUtils.GetUnitID(unitIapItemID);
					
					UnitNetworkController.UnlockUnit(unitID, (err, data) =>
                    {
                        if (string.IsNullOrEmpty(err))
 						{
                            StoreInventory.TakeItem(unitIapItemID, 1);
                         	LoadingIndicator.Instance().Visible = false;
                            OnDone(true);
						}
					});
				}
				else
				{
					Debug.LogError(reconnectErr);
					LoadingIndicator.Instance().Visible = false;
                    OnDone(false);
				}
			});
		}
		
		/// <summary>
		/// Checks local and if found, finalizes on server.
		/// </summary>
		public static void VerifyUnitOnServer (string unitIapItemID, Action<bool> OnDone)
		{
			LoadingIndicator.Instance().Visible = true;
			// A positive inventory balance means a unit was bought in the store but not yet
			// unlocked on the server.
			int remnantsUnitsCount = StoreInventory.GetItemBalance(unitIapItemID);
			if(remnantsUnitsCount > 0)
			{
				FinalizeUnitUnlockOnServer(unitIapItemID, OnDone);
			}
            else
			{							
				Debug.Log("No pending transactions for iapItemID = " + unitIapItemID);
				LoadingIndicator.Instance().Visible = false;
				OnDone(true);
			}
		}

        void StoreError(int errorCode)
        {
			Debug.LogError("Error code = " + errorCode);
			LoadingIndicator.Instance().Visible = false;
			// Runs after the indicator shown by PurchaseStarted is hidden.
			OnStoreError(errorCode);
        }
        void BillingNotSupported()
        {
            IsBillingAllowed = false;
			Debug.LogError("Billing not supported");
        }

        void BillingSupported()
        {
            IsBillingAllowed = true;
			Debug.Log("Billing supported");
        }

        void RestoreTransactionsStarted()
        {
			Debug.Log("RestoreTransactions Started");
			// Raised through the singleton Instance rather than through this object.
			Instance.OnRestoreTransactionsStarted();
        }

        void RestoreTransactionedEnded(bool result)
        {	
			Debug.Log("Restore Transactions "  + (result ? " succeeded." : "failed"));
			
			Instance.OnRestoreTransactionsEnded(result);
        }

        void RegisterStoreEvents()
        {
            //Payment flow
            StoreEvents.OnMarketPurchaseStarted += PurchaseStarted;
            StoreEvents.OnMarketPurchase += PurchaseSucceeded;
            StoreEvents.OnMarketPurchaseCancelled += PurchaseFailed;

            StoreEvents.OnUnexpectedStoreError += StoreError;
            StoreEvents.OnBillingNotSupported += BillingNotSupported;
            StoreEvents.OnBillingSupported += BillingSupported;

            //Restore flow
            StoreEvents.OnRestoreTransactionsStarted += RestoreTransactionsStarted;
            StoreEvents.OnRestoreTransactionsFinished += RestoreTransactionedEnded;

            // The success table is filled by indexer, so a later entry replaces an earlier one: an
            // item with CoinsGained > 0 gets the coins handler even if it matches one of the fixed
            // IDs above.
            _successfulPurchasesCallbacks[ItemsCollection.ChangeNickName.ID] = ChangeNickNamePurchaseSucceeded;

            _successfulPurchasesCallbacks[ItemsCollection.UnlockLayla.ID] = UnlockCharacterPurchaseSucceeded;
            _successfulPurchasesCallbacks[ItemsCollection.UnlockDwayne.ID] = UnlockCharacterPurchaseSucceeded;

            foreach (IapItem item in ItemsCollection.IapItems)
            {
                if (item.CoinsGained > 0)
                {
                    _successfulPurchasesCallbacks[item.ID] = CoinsPackItemPurchaseSucceeded;
                }
            }
        }

        void Start()
        {
            MarkGlobal();

            // Handlers are registered before SoomlaStore.Initialize, so they are in place for any
            // event raised during initialization.
            RegisterStoreEvents();
            SoomlaStore.Initialize(new IapItemsStore());
        }

        protected override void OnDestruct()
        {
            ClearRegisterers();
        }

        /// <summary>
        /// Keyed by item ID: filled in RegisterStoreEvents, read in PurchaseSucceeded, emptied in
        /// ClearRegisterers.
        /// </summary>
        Dictionary<string, Action<PurchasableVirtualItem, string, Dictionary<string, string>>> _successfulPurchasesCallbacks = new Dictionary<string, Action<PurchasableVirtualItem, string, Dictionary<string, string>>>();
    }
}
