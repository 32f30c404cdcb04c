/*
 * Fills an NGUI grid with one PowerupVisualItem per coin-granting IapItem and routes each item's
 * selection to the preview panel. It also turns the preview's buy tap into a Soomla purchase.
 * Population runs whenever Visible is set to true, and the first child is selected by sending it
 * an OnClick message, both while items are added and again a frame after repositioning.
 */
using System.Collections;
using Common;
using Data;
using Shop;
using UI.Dialogs;
using Universal.Analytics;
using Universal.Common;
using Universal.Patterns;
using UnityEngine;
using LeopotamGroup.Network;
using Soomla.Store;
using Soomla;
using Debug = UnityEngine.Debug;

namespace UI.Shop
{
	public class IapsGrid : MonoBehaviour
	{
		IapsViewer _viewer;
		UIGrid _grid;

		void PopulateIaps()
		{		
			NGUITools.DestroyChildren(_grid.transform);
			bool noCoinsPacks = true;
            PowerupVisualItem lastItem = null;
			for (int i = 0; i < ItemsCollection.IapItems.Length; i++) 
			{
				// Stays true only if no IapItem grants coins, including when the array is empty.
				noCoinsPacks &= ItemsCollection.IapItems[i].CoinsGained <= 0;
				if(ItemsCollection.IapItems[i].CoinsGained > 0)
				{
					lastItem = AddIapItem(ItemsCollection.IapItems[i]);
				}		
			}

		    // AddIapItem strips UICenterOnClick from the first item; this strips it from the last
		    // one as well.
		    if (lastItem != null)
		    {
                Destroy(lastItem.GetComponent<UICenterOnClick>());
		    }

		    if (noCoinsPacks)
				Debug.Log("Handle here rediect back to inventory screen...");

			_grid.Reposition();
			// The first child is selected again one frame after Reposition.
			StartCoroutine(DelayedSelectFirst());
		}

		IEnumerator DelayedSelectFirst()
		{
			yield return Globals.Instance.NextFrameWaiter;
			SelectFirstItem();
		}

		void AttachDelegates()
		{
			PreviewItem.Current.OnBuyTapped = OnBuyTapped;
		}

		void OnBuyTapped(CommonDataItem commonItem)
		{
			IapItem item = commonItem as IapItem;
			Debug.Log("Time to direct user to iap actions..." + item.ID);
			
			GoogleAnalyticsV4Extensions.LogEvent("Shop", "Buy Attempt", item.Name, 1);
			// The connection is dropped before the purchase; IapManager's success and failure
			// handlers reconnect before talking to the server.
			NetworkManager.Instance.Disconnect(null);
   
            StoreInventory.BuyItem(item.ID);
		}

		void OnEnable()
		{
			AttachDelegates();
			SelectFirstItem();
		}

		void SelectFirstItem()
		{
			if(_grid != null && _grid.transform.childCount > 0)
			{
				// PowerupVisualItem.OnClick selects this child and raises OnItemselected, which
				// drives PreviewItem.
				_grid.transform.GetChild(0).SendMessage("OnClick");
				Viewer.GetComponentInChildren<UIScrollView>().ResetPosition();
			}
		}

		public IapsViewer Viewer
		{
			get
			{
				if(_viewer == null)
				{
					// Looked up once from the parent chain and cached.
					_viewer = NGUITools.FindInParents<IapsViewer>(transform.parent);
				}

				return _viewer;
			}
		}

		private PowerupVisualItem AddIapItem(IapItem dataItem)
		{
			PowerupVisualItem visualItem = Instantiate<PowerupVisualItem>(Viewer.IapVisualItemPrefab);
			visualItem.IapItem = dataItem;
			
			if(_grid.transform.childCount == 0)
			{
				Destroy(visualItem.GetComponent<UICenterOnClick>());
			}
			
			visualItem.transform.parent = _grid.transform;
			visualItem.transform.Reset(true, true);
			
			SelectFirstItem();
			
			visualItem.OnItemselected += OnItemSelected;
			
            return visualItem;
		}
		
		void OnItemSelected(PowerupVisualItem item)
		{
			PreviewItem.Current.PreviewIapItem(item.IapItem);
		}
		
		void Awake()
		{
			_grid = GetComponent<UIGrid>();
		}

		public bool Visible
		{
			get
			{
				return gameObject.activeSelf;
			}
			set
			{
				gameObject.SetActive(value);
				if(value)
				{
					PopulateIaps();
				}
			}
		}
	}
}
