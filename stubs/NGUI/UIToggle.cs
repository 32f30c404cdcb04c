// Stand-in for the NGUI plug-in's UIToggle: a check box that flips when clicked and runs its onChange list.
using System.Collections.Generic;
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
    public List<EventDelegate> onChange = new List<EventDelegate>();
    [SerializeField] bool _active;

    public bool value
    {
        get { return _active; }
        set { Set(value, true); }
    }

    public void Set(bool state, bool notify)
    {
        if (_active == state)
            return;
        _active = state;
        if (notify)
            EventDelegate.Execute(onChange);
    }

    void OnClick()
    {
        if (enabled)
            value = !value;
    }
}
