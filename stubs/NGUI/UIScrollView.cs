// Stand-in for the NGUI plug-in's UIScrollView, UIDragScrollView and UICenterOnClick: content moved by drags and put back by ResetPosition.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
    Vector3 _start;

    void Awake()
    {
        _start = transform.localPosition;
    }

    public void ResetPosition()
    {
        transform.localPosition = _start;
    }

    public void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
    }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    void Start()
    {
        if (scrollView == null)
            scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
    }

    void OnDrag(Vector2 delta)
    {
        if (enabled && scrollView != null)
            scrollView.MoveRelative(new Vector3(delta.x, delta.y, 0f));
    }
}

public class UICenterOnClick : MonoBehaviour
{
}
