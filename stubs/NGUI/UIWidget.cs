// Stand-in for the NGUI plug-in's UIWidget: a rectangle of the UI with its colour, size, pivot and anchor.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    /// <summary>
    /// Four pivots only; NGUI's UIWidget.Pivot has nine, adding the corners and Right.
    /// </summary>
    public enum Pivot
    {
        Center,
        Left,
        Top,
        Bottom
    }

    public Color color = Color.white;
    /// <summary>
    /// Width and height have no minimum here; NGUI's widget keeps them at or above its minWidth and
    /// minHeight.
    /// </summary>
    public int width = 100;
    public int height = 100;
    [SerializeField] Pivot _pivot = Pivot.Center;
    [SerializeField] Transform _anchor;
    [SerializeField] int _left;
    [SerializeField] int _bottom;
    [SerializeField] int _right;
    [SerializeField] int _top;

    public float alpha
    {
        get { return color.a; }
        set { color.a = value; }
    }

    public Transform cachedTransform
    {
        get { return transform; }
    }

    // As in NGUI, a new pivot moves the transform so that the rectangle stays where it is.
    public Pivot pivot
    {
        get { return _pivot; }
        set
        {
            Vector2 before = PivotOffset(_pivot), after = PivotOffset(value);
            _pivot = value;
            transform.localPosition += new Vector3((after.x - before.x) * width, (after.y - before.y) * height, 0f);
        }
    }

    static Vector2 PivotOffset(Pivot pivot)
    {
        switch (pivot)
        {
            case Pivot.Left:
                return new Vector2(0f, 0.5f);
            case Pivot.Top:
                return new Vector2(0.5f, 1f);
            case Pivot.Bottom:
                return new Vector2(0.5f, 0f);
            default:
                return new Vector2(0.5f, 0.5f);
        }
    }

    public void SetAnchor(GameObject go)
    {
        SetAnchor(go, 0, 0, 0, 0);
    }

    public void SetAnchor(GameObject go, int left, int bottom, int right, int top)
    {
        _anchor = go != null ? go.transform : null;
        _left = left;
        _bottom = bottom;
        _right = right;
        _top = top;
        UpdateAnchor();
    }

    void Update()
    {
        UpdateAnchor();
    }

    // The widget covers its anchor's rectangle (a widget's, else the screen) widened by the offsets.
    void UpdateAnchor()
    {
        if (_anchor == null)
            return;
        UIWidget target = _anchor.GetComponent<UIWidget>();
        Vector2 size = target != null ? new Vector2(target.width, target.height) : new Vector2(Screen.width, Screen.height);
        Vector2 origin = target != null ? PivotOffset(target._pivot) : new Vector2(0.5f, 0.5f);
        float x0 = -origin.x * size.x + _left, y0 = -origin.y * size.y + _bottom;
        float x1 = (1f - origin.x) * size.x + _right, y1 = (1f - origin.y) * size.y + _top;
        width = Mathf.RoundToInt(x1 - x0);
        height = Mathf.RoundToInt(y1 - y0);
        Vector2 p = PivotOffset(_pivot);
        Vector3 local = new Vector3(x0 + (x1 - x0) * p.x, y0 + (y1 - y0) * p.y, 0f);
        transform.position = _anchor.TransformPoint(local);
    }
}
