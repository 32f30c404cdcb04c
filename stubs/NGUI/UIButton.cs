// Stand-in for the NGUI plug-in's UIButtonColor and UIButton: a button that runs its onClick list when clicked and enabled.
using System.Collections.Generic;
using UnityEngine;

public class UIButtonColor : UIWidgetContainer
{
    public enum State
    {
        Normal,
        Disabled
    }

    public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);
    State _state;
    Color _defaultColor;

    // The widget on the button takes the disabled colour, and its own colour back when normal.
    public void SetState(State state, bool instant)
    {
        UIWidget widget = GetComponent<UIWidget>();
        if (widget != null && state != _state)
        {
            if (_state == State.Normal)
                _defaultColor = widget.color;
            widget.color = state == State.Disabled ? disabledColor : _defaultColor;
        }
        _state = state;
    }
}

public class UIButton : UIButtonColor
{
    public List<EventDelegate> onClick = new List<EventDelegate>();

    // As in NGUI: the button's collider is switched when it has one, else the button itself.
    public bool isEnabled
    {
        get
        {
            Collider collider = GetComponent<Collider>();
            return enabled && (collider == null || collider.enabled);
        }
        set
        {
            Collider collider = GetComponent<Collider>();
            if (collider != null)
                collider.enabled = value;
            else
                enabled = value;
            SetState(value ? State.Normal : State.Disabled, false);
        }
    }

    void OnClick()
    {
        if (isEnabled)
            EventDelegate.Execute(onClick);
    }
}
