// Stand-in for the NGUI plug-in's EventDelegate: a callback kept in a control's list and run by Execute.
using System.Collections.Generic;
using UnityEngine;

public class EventDelegate
{
    public delegate void Callback();

    readonly Callback _callback;

    // As in NGUI, a callback whose target has been destroyed is not run.
    public MonoBehaviour target;

    public EventDelegate(Callback call)
    {
        _callback = call;
        target = call.Target as MonoBehaviour;
    }

    public bool Execute()
    {
        if (!ReferenceEquals(target, null) && target == null)
            return false;
        _callback();
        return true;
    }

    public static void Execute(List<EventDelegate> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            if (list[i] != null)
                list[i].Execute();
        }
    }

    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        foreach (EventDelegate d in list)
        {
            if (d._callback == callback)
                return d;
        }
        var added = new EventDelegate(callback);
        list.Add(added);
        return added;
    }
}
