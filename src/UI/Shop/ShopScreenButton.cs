/*
 * A toggle button in the shop header. When it turns on, it opens a ShopTabs tab chosen by the
 * GameObject's name (ArtefactsButton, PowerupsButton or CoinsButton). Any other name does nothing.
 */
using Universal.Analytics;
using Universal.Common;
using UnityEngine;

namespace UI.Shop
{
    public class ShopScreenButton : MonoBehaviour
    {
        UIToggle _toggle;

        void Awake()
        {
            ResolveRef();
            AttachDelegates();
        }

        void AttachDelegates()
        {
            _toggle.onChange.Add(new EventDelegate(OnChange));
        }

        void ResolveRef()
        {
            _toggle = transform.Require<UIToggle>();
        }

        void OnChange()
        {
            // Only the toggle turning on switches tabs, so the button being turned off is ignored.
            if (_toggle.value)
            {
                switch (name)
                {
                    case "ArtefactsButton":
                        ShopTabs.Current.ShowArtefactsTab();
                        break;

                    case "PowerupsButton":
                        ShopTabs.Current.ShowPowerupsTab();
                        break;

                    case "CoinsButton":
                        ShopTabs.Current.ShowIapsTab();
                        break;
                }
            }
        }

        /// <summary>
        /// Other code calls this to jump to this button's tab, for example the IAP redirect after a
        /// failed purchase. Setting the toggle on is what makes OnChange open the tab.
        /// </summary>
        public void DisplayScreen()
        {
            gameObject.SetActive(true);
            _toggle.Set(true, true);
        }
    }
}
