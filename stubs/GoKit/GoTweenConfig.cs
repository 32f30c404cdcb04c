// Stand-in for the GoKit tween plug-in: the properties a tween animates and its onComplete.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GoTweenConfig
{
    internal readonly List<Func<object, Action<float>>> Properties = new List<Func<object, Action<float>>>();
    internal Action<AbstractGoTween> OnComplete;

    public GoTweenConfig position(Vector3 endValue, bool isRelative = false)
    {
        return Vector(t => t.position, (t, v) => t.position = v, endValue, isRelative);
    }

    public GoTweenConfig localPosition(Vector3 endValue, bool isRelative = false)
    {
        return Vector(t => t.localPosition, (t, v) => t.localPosition = v, endValue, isRelative);
    }

    GoTweenConfig Vector(Func<Transform, Vector3> get, Action<Transform, Vector3> set, Vector3 endValue, bool isRelative)
    {
        return Add(target =>
        {
            Transform t = (Transform)target;
            Vector3 start = get(t), end = isRelative ? start + endValue : endValue;
            return k => set(t, Vector3.Lerp(start, end, k));
        });
    }

    internal GoTweenConfig Add(Func<object, Action<float>> property)
    {
        Properties.Add(property);
        return this;
    }

    public GoTweenConfig onComplete(Action<AbstractGoTween> onComplete)
    {
        OnComplete = onComplete;
        return this;
    }

    public GoTweenConfig clearEvents()
    {
        OnComplete = null;
        return this;
    }

    public GoTweenConfig clearProperties()
    {
        Properties.Clear();
        return this;
    }
}
