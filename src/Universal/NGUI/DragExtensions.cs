using UnityEngine;

namespace Universal.NGUI
{
    public static class DragExtensions
    {
        // Drags on the object scroll only while the grid's row is wider than the panel that clips it.
        public static void CancelDragIfNeeded(this GameObject go, UIGrid grid)
        {
            UIPanel panel = NGUITools.FindInParents<UIPanel>(grid.gameObject);
            bool fits = panel == null || grid.transform.childCount * grid.cellWidth <= panel.width;
            foreach (UIDragScrollView drag in go.GetComponentsInChildren<UIDragScrollView>(true))
            {
                drag.enabled = !fits;
            }
        }
    }
}
