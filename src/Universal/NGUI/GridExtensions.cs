/*
 * Drives an NGUI grid on the same object: it can select the first child by sending it OnClick and
 * reset the enclosing scroll view, or number the children's names. Both the grid and the scroll
 * view are cached in Awake, so these methods rely on it having run.
 */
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
            // Runs on the grid's coroutine so that selection happens after waiting for the shared
            // next-frame waiter.
            _grid.StartCoroutine(DelayedSelectFirst());
        }

        IEnumerator DelayedSelectFirst()
        {
            yield return SingletonBehaviour<global::Common.Globals>.Instance.NextFrameWaiter;
            SelectFirstItemNow();
        }

        private void SelectFirstItemNow()
        {
            // With no grid or no children nothing is clicked, but the scroll view is still reset.
            if (_grid != null &&  _grid.transform.childCount > 0)
            {
                    _grid.transform.GetChild(0).SendMessage("OnClick");
            }

            if (_scroller != null)
            {
                _scroller.ResetPosition();
            }
        }

        // Prefixes each child's name with its place, so that a grid sorted by name keeps the order laid out.
        public void MarkPositions()
        {
            for (int i = 0; i < _grid.transform.childCount; i++)
            {
                Transform child = _grid.transform.GetChild(i);
                // A child named "Item" at index 3 becomes "03 Item"; calling again adds another
                // prefix.
                child.name = i.ToString("D2") + " " + child.name;
            }
        }
    }
}
