using System;
using UnityEngine;

namespace UI.Shop
{
    // The back button the shop and the leaderboard share: a click runs what the screen shown last set.
    public class BackButton : MonoBehaviour
    {
        static BackButton _current;

        public Action OnExitButtonTapped;

        public static BackButton Current
        {
            get
            {
                if (_current == null)
                {
                    _current = FindObjectOfType<BackButton>();
                }
                return _current;
            }
        }

        void OnClick()
        {
            if (OnExitButtonTapped != null)
            {
                OnExitButtonTapped();
            }
        }
    }
}
