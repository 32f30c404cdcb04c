using System.Collections;
using Universal.Patterns;
using UnityEngine;

namespace Universal.NGUI
{
    /// <summary>
    /// Grid Automation
    /// </summary>
    public class GridExtensions : MonoBehaviour
    {
        private UIGrid _grid;
        private UIScrollView _scroller;

        void Awake()
        {
            _grid = GetComponent<UIGrid>();
            _scroller = NGUITools.FindInParents<UIScrollView>(gameObject);
        }

        public void SelectFirstItem()
        {
            _grid.StartCoroutine(DelayedSelectFirst());
        }

        IEnumerator DelayedSelectFirst()
        {
            yield return SingletonBehaviour<global::Common.Globals>.Instance.NextFrameWaiter;
            SelectFirstItem2();
        }

        private void SelectFirstItem2()
        {
            if (_grid != null &&  _grid.transform.childCount > 0)
            {
                    _grid.transform.GetChild(0).SendMessage("OnClick");
            }

            _scroller.ResetPosition();
        }
    }
}
