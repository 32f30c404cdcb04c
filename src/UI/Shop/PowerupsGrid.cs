/*
 * Lists every powerup the current profile does not own in an NGUI grid and feeds the selection
 * back to the parent PowerupsViewer. View shows the grid, points the back button at the inventory
 * screen, hides the IAP and artefact tab buttons, then rebuilds the list. Each item's selection
 * event sets Viewer.SelectedPowerup, which the viewer's buy flow reads, and shows the item in the
 * previewer. When nothing is left to buy, it returns straight to the inventory screen.
 */
using GamePlay;
using TiledObjects.MovingObjects.Controllers;
using UnityEngine;
using LeopotamGroup.Network;
using Universal.Common;
using Universal.NGUI;
using Universal.Sfx;
using Universal.Analytics;
using Universal.Patterns;
using System;
namespace UI.Shop
{
    public class PowerupsGrid : MonoBehaviour
    {
        PowerupsViewer _viewer;
        UIGrid _grid;

        private void PopulateDataPowerups()
        {
            PowerupVisualItem lastItem = null;
            NGUITools.DestroyChildren(_grid.transform);

            bool noPowerupsLeft = true;
            for (int i = 0; i < Data.ItemsCollection.Powerups.Length; i++)
            {
                // A powerup is listed only when its integer ID is absent from the owned list, so
                // owning all of them leaves noPowerupsLeft true.
                if (PlayerProfile.Current.Powerups.IndexOf(Data.ItemsCollection.Powerups[i].ID_INT) == -1)
                {
                    lastItem = AddPowerupItem(Data.ItemsCollection.Powerups[i]);
                    noPowerupsLeft = false;
                }
            }

            // The last item loses its centering component, and the first lost it in
            // AddPowerupItem, so neither edge item recenters the scroller when tapped.
            if (lastItem != null)
            {
                Destroy(lastItem.GetComponent<UICenterOnClick>());
            }

            if (noPowerupsLeft)
            {
                Viewer.DisplayInventoryScreen();
                Debug.Log("No powerups left, rediect back to inventory screen...");

                return;
            }


            _grid.Reposition();
            Viewer.GetComponentInChildren<UIScrollView>().ResetPosition();
            // The viewer defers this selection by one frame, after the reposition and scroll reset
            // above.
            Viewer.SelectFirstItem(_grid, Viewer.GetComponentInChildren<UIScrollView>());
        }

        public PowerupsViewer Viewer
        {
            get
            {
                // The viewer is searched for among the parents on first use and then cached.
                if (_viewer == null)
                {
                    _viewer = NGUITools.FindInParents<PowerupsViewer>(transform.parent);
                }
                return _viewer;
            }
        }

        PowerupVisualItem AddPowerupItem(Data.Item dataItem)
        {
            var item = Instantiate(Viewer.PowerupVisualItemPrefab);
            item.DataItem = dataItem;

            var firstChild = false;
            // The first child of the grid keeps no centering component and is sent OnClick once it
            // has been placed.
            if (_grid.transform.childCount == 0)
            {
                Destroy(item.GetComponent<UICenterOnClick>());
                firstChild = true;
            }

            item.transform.parent = _grid.transform;
            item.transform.Reset(true, true);

            if (firstChild)
            {
                item.SendMessage("OnClick");
            }

            // The handler is attached after the OnClick above, so that click is not routed through
            // OnItemSelected.
            item.OnItemselected += OnItemSelected;


            return item;
        }

        void OnItemSelected(PowerupVisualItem item)
        {
            Viewer.SelectedPowerup = item;
            Viewer.Previewer.PreviewPowerupItem(item.DataItem);
        }

        private void Awake()
        {
            _grid = GetComponent<UIGrid>();
        }

        public void View()
        {
            this.gameObject.SetActive(true);

            // Back now returns to the inventory screen instead of leaving the shop.
            BackButton.Current.OnExitButtonTapped = BackToPowerupsScreen;

            ShopScreenButtons.Current.IapScreenButton.gameObject.SetActive(false);
            ShopScreenButtons.Current.ArtefactScreenButton.gameObject.SetActive(false);

            PopulateDataPowerups();
            Viewer.gameObject.CancelDragIfNeeded(_grid);
        }

        void BackToPowerupsScreen()
        {
            Viewer.DisplayInventoryScreen();
        }

        void Update()
        {
            // Escape behaves like the back button while this grid is active.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                BackToPowerupsScreen();
            }
        }
    }
}
