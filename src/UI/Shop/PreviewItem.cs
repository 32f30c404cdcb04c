/*
 * Shows the details of the selected shop item: icon, description, price, and the buy and video
 * buttons. It has three modes: a powerup for sale with a coin price, an IAP pack with the coins
 * gained and a real-money price, and an owned profile item with no price or buy button. The buy
 * button forwards the shown item to OnBuyTapped, which PowerupsViewer assigns.
 */
using Data;
using UnityEngine;
using Universal.Common;
using LeopotamGroup.FX;
using Misc;
using Universal.Patterns;
using System;

namespace UI.Shop
{
    public class PreviewItem : MonoBehaviour
    {
        /// <summary>
        /// Awake normally sets this field. Failing that, the Preview child of the scene's UIRoot is
        /// found and activated.
        /// </summary>
        public static PreviewItem Current
        {
            get
            {
                if (_current == null)
                {
                    var root = FindObjectOfType<UIRoot>();
                    _current = root.transform.SeekChild("Preview").GetComponent<PreviewItem>();
                    _current.gameObject.SetActive(true);
                }
                return _current;
            }
        }
        static PreviewItem _current;

        public NGUIExtensions.UILocalizeRtlSupport Description;
        public UISprite Icon;
        public UILabel Price;
        public UIButton BuyButton;
        public UILabel CoinGains;
        public UISprite PriceCoin;
        public UIButton PlayVideoButton;

        Item _currentDataItem;
        IapItem _currentIapItem;

        /// <summary>
        /// Receives the previewed item when the buy button is tapped, and nothing happens while it
        /// is null.
        /// </summary>
        public Action<CommonDataItem> OnBuyTapped;

        /// <summary>
        /// The icon's starting x, captured in Start, is restored for powerup views after IAP views
        /// move the icon to 0.
        /// </summary>
        float _savedX;
        void Awake()
        {
            _current = this;
            if (BuyButton != null)
            {
                BuyButton.onClick.Add(new EventDelegate(OnBuyButtonTapped));
            }

            PlayVideoButton.onClick.Add(new EventDelegate(OnPlayVideoTapped));
        }

        void Start()
        {
            _savedX = Icon.transform.localPosition.x;
        }

        void OnBuyButtonTapped()
        {
            if (OnBuyTapped != null)
            {
                // The IAP item takes precedence, and the data item is used only when no IAP item
                // is set.
                CommonDataItem dataItem = _currentIapItem;

                if (dataItem == null)
                {
                    dataItem = _currentDataItem;
                }

                OnBuyTapped(dataItem);
            }
        }

        void OnPlayVideoTapped()
        {
            // Plays the current data item's video, passing 360 with its VideoID.
            YoutubeManager.Instance.PlayVideo(_currentDataItem.VideoID, 360);
        }

        void ShowIcon(CommonDataItem item)
        {
            // The sprite is looked up by the item's Name, so every item's name must exist as a
            // sprite in the atlas.
            Icon.spriteName = item.Name;
            Icon.MakePixelPerfect();

            Icon.alpha = 1;
        }

        public void PreviewPowerupItem(Item item)
        {
            _currentIapItem = null;
            _currentDataItem = item;

            CoinGains.gameObject.SetActive(false);
            Description.Key = item.DescriptionKey;
            // The NewSlot item has no video, so its video button is hidden.
            PlayVideoButton.gameObject.SetActive(item.Name != "NewSlot");

            // Description shows only when coin gains are hidden, and coin gains were just hidden
            // here.
            Description.gameObject.SetActive(!CoinGains.gameObject.activeSelf);
            ShowIcon(item);
            Icon.transform.SetX(_savedX);


            Price.gameObject.SetActive(true);
            Price.text = item.Price.ToString();
            PriceCoin.gameObject.SetActive(true);
            BuyButton.gameObject.SetActive(true);
        }

        public void PreviewIapItem(IapItem item)
        {
            _currentDataItem = null;
            _currentIapItem = item;

            CoinGains.text = item.CoinsGained.ToString();
            CoinGains.gameObject.SetActive(true);
            PlayVideoButton.gameObject.SetActive(false);
            Description.gameObject.SetActive(!CoinGains.gameObject.activeSelf);
            ShowIcon(item);
            Icon.transform.SetX(0);

            Price.gameObject.SetActive(true);
            // The IAP price is shown with a "$" suffix, and the coin icon is hidden.
            Price.text = item.RealCurrencyPrice.ToString() + "$"; 
            PriceCoin.gameObject.SetActive(false);
            BuyButton.gameObject.SetActive(true);
        }

        public void PreviewPlayerProfileItem(Item item)
        {
            // A null item is logged and leaves the previous preview on screen.
            if (item == null)
            {
                Debug.Log("No data item provided...");
                return;
            }

            _currentDataItem = item;

            CoinGains.gameObject.SetActive(false);
            Description.Key = item.DescriptionKey;
            PlayVideoButton.gameObject.SetActive(item.Name != "NewSlot");

            Description.gameObject.SetActive(!CoinGains.gameObject.activeSelf);
            ShowIcon(item);
            Icon.transform.SetX(_savedX);

            // Owned items show no price and cannot be bought.
            Price.gameObject.SetActive(false);
            BuyButton.gameObject.SetActive(false);
        }
    }
}
