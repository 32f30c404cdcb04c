// Stand-in for the NGUI plug-in's UIWrapContent: a horizontal row of items, one item size apart, wrapping around the view's centre.
using System.Linq;
using UnityEngine;

public class UIWrapContent : MonoBehaviour
{
    public int itemSize = 100;

    public void SortBasedOnScrollMovement()
    {
        // Always along x; NGUI uses y when its scroll view moves vertically.
        Transform[] children = transform.Cast<Transform>().OrderBy(t => t.localPosition.x).ToArray();
        for (int i = 0; i < children.Length; i++)
            children[i].localPosition = new Vector3(i * itemSize, 0f, 0f);
    }

    // Items further than half the row from the view's centre (the parent's origin) move to the other end.
    public void WrapContent()
    {
        float extents = itemSize * transform.childCount * 0.5f;
        float center = transform.parent != null ? transform.InverseTransformPoint(transform.parent.position).x : 0f;
        foreach (Transform child in transform)
        {
            float distance = child.localPosition.x - center;
            if (distance < -extents)
                child.localPosition += new Vector3(extents * 2f, 0f, 0f);
            else if (distance > extents)
                child.localPosition -= new Vector3(extents * 2f, 0f, 0f);
        }
    }
}
