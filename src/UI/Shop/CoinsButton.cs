/*
 * Puts PlayerProfile's coin count into the child label at Start and whenever UpdateValue is
 * called. Current finds the button in the scene and caches it.
 */
using UnityEngine;

namespace UI.Shop
{
    // The coins of the player, shown in the header of the shop.
    public class CoinsButton : MonoBehaviour
    {
        static CoinsButton _current;

        public static CoinsButton Current
        {
            get
            {
                // Searches again whenever the cached button is missing or destroyed, because
                // Unity's null check treats destroyed objects as null.
                if (_current == null)
                {
                    _current = FindObjectOfType<CoinsButton>();
                }
                return _current;
            }
        }

        void Start()
        {
            UpdateValue();
        }

        public void UpdateValue()
        {
            GetComponentInChildren<UILabel>().text = PlayerProfile.Current.Coins.ToString();
        }
    }
}
