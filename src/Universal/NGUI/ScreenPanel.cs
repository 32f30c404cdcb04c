/*
 * Gives one ScreenPanel, found in the scene or else created on a new object, whose UIPanel the
 * screen fader parents and anchors to.
 */
using UnityEngine;

namespace Universal.NGUI
{
    [RequireComponent(typeof(UIPanel))]
    public class ScreenPanel : MonoBehaviour
    {
        static ScreenPanel _instance;

        public static ScreenPanel Instance()
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ScreenPanel>();
                if (_instance == null)
                {
                    _instance = new GameObject("ScreenPanel").AddComponent<ScreenPanel>();
                }
            }
            return _instance;
        }

        public UIPanel Panel
        {
            // The UIPanel is looked up on each read, not cached.
            get { return GetComponent<UIPanel>(); }
        }
    }
}
