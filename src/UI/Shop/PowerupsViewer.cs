/*
 * Drives the powerups tab. Its inventory grid shows owned powerups, empty slots and a buy-slot
 * button, and it can switch to PowerupsGrid to buy new powerups. Buying a powerup calls
 * UnitNetworkController to buy it, then to equip it, then rebuilds the inventory. Buying a slot
 * updates coins and slot count and rebuilds. Failed purchases open the IAP tab. Both display
 * methods need OfflineTest or a connected network with a profile, and otherwise return to the main
 * screen. _inputLocked, released later by Invoke, stops repeated taps on the slot dialog from
 * running twice.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using GamePlay;
using TiledObjects.MovingObjects;
using TiledObjects.MovingObjects.Controllers;
using UnityEngine;
using Common;
using LeopotamGroup.Network;
using Universal.Analytics;
using Universal.Common;
using Universal.NGUI;
using Universal.Patterns;
using Universal.Sfx;
using Debug = UnityEngine.Debug;

namespace UI.Shop
{
    public class PowerupsViewer : MonoBehaviour
    {
        BuySlotDialog _buySlotDialog;

        public PlayerProfileVisualItem PlayerProfileVisualItemPrefab;
        public PowerupVisualItem PowerupVisualItemPrefab;
        public UIButton BuySlotButtonPrefab;
        public PreviewItem Previewer;

        UIButton _buySlotButton;
        UIGrid _playerProfileGrid;
    
        PowerupsGrid _powerupsGrid;
        public bool OfflineTest;

        /// <summary>
        /// Set by PowerupsGrid when an item is selected, and read by BuyPowerupDelayed to know what
        /// to buy.
        /// </summary>
        [HideInInspector]
        public PowerupVisualItem SelectedPowerup;

        UIScrollView _scroller;

        Transform _tempParent;
        /// <summary>
        /// Set by the slot-dialog handlers and cleared by UnlockInput after a delay, so taps within
        /// that window are ignored.
        /// </summary>
        bool _inputLocked;

        void Awake()
        {
            ResolveRefs();
            AttachDelegates();
        }

        /// <summary>
        /// The passed item is ignored, and the purchase uses SelectedPowerup instead.
        /// </summary>
        void OnBuyTapped(Data.CommonDataItem dataItem)
        {
            LoadingIndicator.Instance().Visible = true;
            StartCoroutine(BuyPowerupDelayed());
        }

        IEnumerator BuyPowerupDelayed()
        {
            // The request waits one second while the loading indicator is already visible.
            yield return Globals.Instance.OneSecWaiter;

            GoogleAnalyticsV4Extensions.LogEvent("Shop", "Buy", SelectedPowerup.DataItem.Name, 0);

            UnitNetworkController.BuyPowerup(SelectedPowerup.DataItem.ID_INT, (err, data) =>
            {
                // Success needs both an empty error and a non-null result. Coins and the owned
                // list are then replaced from the server's reply before the new powerup is
                // equipped.
                if (string.IsNullOrEmpty(err) && data != null)
                {
                    PlayerProfile.Current.Coins = data.Value.coins;
                    PlayerProfile.Current.Powerups = new List<int>(data.Value.powerups);
                    CoinsButton.Current.UpdateValue();
                    UnitNetworkController.EquipPowerup(SelectedPowerup.DataItem.ID_INT, true, (err2, data2) =>
                    {
                        if (!string.IsNullOrEmpty(err2))
                        {
                            Debug.Log(err2);
                        }

                        // The inventory is rebuilt even when equipping fails, because the error is
                        // only logged.
                        LoadingIndicator.Instance().Visible = false;
                        DisplayInventoryScreen();
                    });
                }
                else
                {
                    // Any buy failure sends the user to the IAP tab and re-shows the artefacts
                    // button that PowerupsGrid hid.
                    ShopScreenButtons.Current.ArtefactScreenButton.gameObject.SetActive(true);
                    ShopScreenButtons.Current.IapScreenButton.DisplayScreen();

                    LoadingIndicator.Instance().Visible = false;
                    Debug.Log("Redirect to Iaps Screen");
                }
            });
        }

        void ResolveRefs()
        {
            _playerProfileGrid = transform.SeekComponent<UIGrid>("PlayerProfileGrid");
            _powerupsGrid = transform.SeekComponent<PowerupsGrid>("PowerupsGrid");
            // A single buy-slot button instance is created here and then moved in and out of the
            // profile grid across rebuilds.
            _buySlotButton = Instantiate(BuySlotButtonPrefab);
            _buySlotButton.transform.parent = _playerProfileGrid.transform;

            _tempParent = new GameObject("tempParent").transform;
            _tempParent.gameObject.SetActive(false);

            _scroller = transform.SeekComponent<UIScrollView>("PowerupsScroller");
        }

        void AttachDelegates()
        {
            if (_buySlotButton != null)
            {
                // The list is cleared first because OnEnable calls this again, which would
                // otherwise add duplicate click handlers.
                _buySlotButton.onClick.Clear();
                _buySlotButton.onClick.Add(new EventDelegate(OnBuySlotClicked));
            }

            Previewer.OnBuyTapped = OnBuyTapped;
        }

        void OnEnable()
        {
            AttachDelegates();
        }

        public void SelectFirstItem(UIGrid grid, UIScrollView scroller)
        {
            StartCoroutine(DelayedSelectFirst(grid, scroller));
        }

        /// <summary>
        /// Selection waits one frame, and the grid and scroller are passed through unchanged.
        /// </summary>
        IEnumerator DelayedSelectFirst(UIGrid grid, UIScrollView scroller)
        {
            yield return Globals.Instance.NextFrameWaiter;

            SelectFirstItemNow(grid, scroller);
        }

        void SelectFirstItemNow(UIGrid grid, UIScrollView scroller)
        {
            if (grid != null && grid.transform.childCount > 0)
            {
                // The first child handles its own OnClick, which selects it and updates the
                // previewer.
                grid.transform.GetChild(0).SendMessage("OnClick");
            }

            scroller.ResetPosition();
        }

        void PopulatePlayerProfileItems()
        {
            Previewer.gameObject.SetActive(true);

            if (_buySlotButton != null)
            {
                // The button is detached before DestroyChildren so that it survives the rebuild.
                _buySlotButton.transform.parent = null;
            }

            NGUITools.DestroyChildren(_playerProfileGrid.transform);
            PlayerProfileVisualItem firstItem = null;


            // For example, NewSlots 4 with 2 owned powerups gives 2 empty slots. A zero or
            // negative result adds no empty slots.
            var numOfEmptySlots = PlayerProfile.Current.NewSlots - PlayerProfile.Current.Powerups.Count;


            for (int i = 0; i < PlayerProfile.Current.Powerups.Count; i++)
            {
                var isEquipped = PlayerProfile.Current.EquippedPowerups.IndexOf(PlayerProfile.Current.Powerups[i]) >= 0;


                if (i == 0)
                {
                    // firstItem stays null if the first powerup ID has no data item.
                    firstItem = AddPowerupItem(PlayerProfile.Current.Powerups[i].ToString(), isEquipped);
                }
                else
                {
                    AddPowerupItem(PlayerProfile.Current.Powerups[i].ToString(), isEquipped);
                }
            }

            for (int i = 0; i < numOfEmptySlots; i++)
            {
                // An empty slot becomes firstItem only when no powerup item was created.
                if (firstItem == null && i == 0)
                {
                    firstItem = AddPowerupItem(string.Empty, false);
                }
                else
                {
                    AddPowerupItem(string.Empty, false);
                }
            }


            if (firstItem != null)
            {
                Destroy(firstItem.GetComponent<UICenterOnClick>());
            }

            if (_buySlotButton != null)
            {
                // At five slots the button is destroyed and the field set to null, so later
                // rebuilds never re-add it.
                if (PlayerProfile.Current.NewSlots >= 5)
                {
                    RemoveSlotButton();
                }
                else
                {
                    _buySlotButton.transform.parent = _playerProfileGrid.transform;
                    _buySlotButton.transform.Reset(true, true);
                }
            }
            // This strips centering from whatever child is last, which is the buy button when it
            // is present.
            CancelCenterOnLastItem();

            _playerProfileGrid.Reposition();

            _scroller.ResetPosition();

            // With more than three children, a UIDragScrollView linked to the scroller is added to
            // this object once.
            if (_playerProfileGrid.transform.childCount > 3)
            {
                var drag = transform.GetComponent<UIDragScrollView>();
                if (drag == null)
                {
                    drag = transform.gameObject.AddComponent<UIDragScrollView>();
                    drag.scrollView = _scroller;
                }
            }

            gameObject.CancelDragIfNeeded(_playerProfileGrid);
        }

        void CancelCenterOnLastItem()
        {
            if (_playerProfileGrid != null && _playerProfileGrid.transform.childCount > 0)
            {
                var center = _playerProfileGrid.transform.GetChild(_playerProfileGrid.transform.childCount - 1).GetComponent<UICenterOnClick>();
                if (center != null)
                {
                    Destroy(center);
                }
            }
        }

        void RemoveSlotButton()
        {
            Destroy(_buySlotButton.gameObject);
            _buySlotButton = null;
        }

        /// <summary>
        /// An empty targetID means an empty slot and uses the NewSlot data item. Otherwise the
        /// lookup matches the ID as a string, so the owned int's ToString must equal Item.ID. When
        /// nothing matches, the new instance is destroyed and null is returned.
        /// </summary>
        PlayerProfileVisualItem AddPowerupItem(string targetID, bool isEquipped)
        {
            var item = Instantiate(PlayerProfileVisualItemPrefab);

            Data.Item dataItem = null;

            if (!string.IsNullOrEmpty(targetID))
            {
                dataItem = Array.Find(Data.ItemsCollection.Powerups, t => t.ID == targetID);
            }
            else
            {
                dataItem = Data.ItemsCollection.NewSlot;
            }

            if (dataItem == null)
            {
                Debug.Log("No dataitem with the id = " + targetID);
                Destroy(item.gameObject);
                return null;
            }

            item.DataItem = dataItem;
            item.Equipped = isEquipped;

            item.transform.parent = _playerProfileGrid.transform;
            item.transform.Reset(true, true);


            return item;
        }

        void OnBuySlotClicked()
        {
            if (_inputLocked)
            {
                return;
            }

            _inputLocked = true;


            // The next slot's price comes from the extension whose ID_INT is one more than the
            // current slot count. For example, 3 slots looks up extension 4.
            var dataItem = Array.Find(Data.ItemsCollection.Extensions, it => it.ID_INT == (PlayerProfile.Current.NewSlots + 1));


            // The dialog is built once and reused, with its price refreshed on each opening.
            if (_buySlotDialog == null)
            {
                _buySlotDialog = new BuySlotDialog((int)dataItem.Price, "BuySlotDialog");
                _buySlotDialog.Set("shop.popup.buyslot", this, OnCloseBuySlotClicked, OnConfirmBuySlotClicked);
            }

            _buySlotDialog.SlotPrice = (int)dataItem.Price;
            _buySlotDialog.Visible = true;

            // The lock is held for 0.1 s, so a second tap right after opening is ignored.
            Invoke("UnlockInput", 0.1f);
        }

        void UnlockInput()
        {
            _inputLocked = false;
        }

        void OnCloseBuySlotClicked()
        {
            if (_inputLocked)
            {
                return;
            }

            _inputLocked = true;

            _buySlotDialog.Visible = false;
            // Closing holds the lock for two seconds.
            Invoke("UnlockInput", 2.0f);
        }

        void OnConfirmBuySlotClicked()
        {
            if (_inputLocked)
            {
                return;
            }

            _inputLocked = true;

            GoogleAnalyticsV4Extensions.LogEvent("Shop", "Buy", "New Slot", 0);

            LoadingIndicator.Instance().Visible = true;

            // The request asks for slot NewSlots + 1. On success the profile is updated and the
            // whole inventory rebuilt. The dialog is hidden whatever the outcome.
            UnitNetworkController.BuySlot(PlayerProfile.Current.NewSlots + 1, (err, data) =>
            {
                if (string.IsNullOrEmpty(err))
                {
                    PlayerProfile.Current.Coins = data.coins;
                    PlayerProfile.Current.NewSlots = data.newSlots;
                    PopulatePlayerProfileItems();
                    CoinsButton.Current.UpdateValue();
                }
                else
                {
                    Debug.Log(err);
                }

                _buySlotDialog.Visible = false;

                // Only this exact error text redirects to the IAP tab, and other errors are just
                // logged.
                if (err == "not enough coins")
                {
                    ShopScreenButtons.Current.ArtefactScreenButton.gameObject.SetActive(true);
                    ShopScreenButtons.Current.IapScreenButton.DisplayScreen();

                    Debug.Log("Not enought coins, redirect user to iap screen.");
                }
                LoadingIndicator.Instance().SetHiddenDelayed(1f);
            });

            // The lock is released two seconds after the request is sent, whether or not the reply
            // has arrived.
            Invoke("UnlockInput", 2.0f);
        }

        public void DisplayPowerupsScreen()
        {
            if (OfflineTest || (NetworkManager.IsInstanceCreated() && NetworkManager.Instance.IsConnected && PlayerProfile.Current != null))
            {

                _playerProfileGrid.gameObject.SetActive(false);
                _powerupsGrid.View();
            }
            else
            {
                Game.BackToMainScreen();
            }
        }

        void ExitTapped()
        {
            Game.BackToMainScreen();
        }

        void Update()
        {
            // When the buy grid is active, Escape is left to PowerupsGrid, which returns to the
            // inventory instead of leaving the shop.
            if (Input.GetKeyDown(KeyCode.Escape) && !_powerupsGrid.gameObject.activeSelf)
            {
                ExitTapped();
            }
        }

        public void DisplayInventoryScreen()
        {
            if (OfflineTest || (NetworkManager.IsInstanceCreated() && NetworkManager.Instance.IsConnected && PlayerProfile.Current != null))
            {
                ShopScreenButtons.Current.ArtefactScreenButton.gameObject.SetActive(true);
                ShopScreenButtons.Current.IapScreenButton.gameObject.SetActive(true);

                // Back leaves the shop from the inventory screen, undoing the redirect that
                // PowerupsGrid.View set.
                BackButton.Current.OnExitButtonTapped = ExitTapped;

                _powerupsGrid.gameObject.SetActive(false);
                _playerProfileGrid.gameObject.SetActive(true);

                PopulatePlayerProfileItems();
                SelectFirstItem(_playerProfileGrid, _scroller);
            }
            else
            {
                Game.BackToMainScreen();
            }
        }

        /// <summary>
        /// The previewer is hidden as well, since it is a separate object shared with other tabs.
        /// </summary>
        public void Hide()
        {
            Previewer.gameObject.SetActive(false);
            this.gameObject.SetActive(false);
        }
    }
}
