// Stand-in for the NGUI plug-in's UIEventListener: passes its object's drag and select messages to delegates.
using UnityEngine;

/// <summary>
/// Only drags and selects are passed on here; NGUI's listener also passes clicks, presses and
/// hovers.
/// </summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void BoolDelegate(GameObject go, bool state);

    public VectorDelegate onDrag;
    public BoolDelegate onSelect;

    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }

    void OnDrag(Vector2 delta)
    {
        if (onDrag != null)
            onDrag(gameObject, delta);
    }

    void OnSelect(bool selected)
    {
        if (onSelect != null)
            onSelect(gameObject, selected);
    }
}
