/*
 * Anchors an object's NGUI widget to its parent with zero offsets, and does nothing when either
 * one is missing.
 */
using UnityEngine;

namespace Universal.NGUI
{
    public static class AnchorExtensions
    {
        public static void SetAnchor(this GameObject go)
        {
            UIWidget widget = go.GetComponent<UIWidget>();
            if (widget != null && go.transform.parent != null)
            {
                widget.SetAnchor(go.transform.parent.gameObject);
            }
        }
    }
}
