// Stand-in for the GoKit tween plug-in: Go runs its tweens in Update by Time.deltaTime (linear) and calls onComplete at the end.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public class Go : MonoBehaviour
{
    static Go _instance;
    readonly List<GoTween> _tweens = new List<GoTween>();

    public static GoTween to(object target, float duration, GoTweenConfig config)
    {
        if (_instance == null)
        {
            _instance = new GameObject("GoKit").AddComponent<Go>();
            DontDestroyOnLoad(_instance.gameObject);
        }
        var tween = new GoTween(target, duration, config);
        _instance._tweens.Add(tween);
        return tween;
    }

    void Update()
    {
        foreach (GoTween tween in _tweens.ToList())
            if (tween.Ended(Time.deltaTime))
            {
                _tweens.Remove(tween);
                tween.Complete();
            }
    }
}

public abstract class AbstractGoTween { }

public class GoTween : AbstractGoTween
{
    readonly object _target;
    readonly float _duration;
    readonly List<Func<object, Action<float>>> _properties;
    readonly Action<AbstractGoTween> _onComplete;
    List<Action<float>> _setters;
    float _elapsed;

    public GoTween(object target, float duration, GoTweenConfig config)
    {
        _target = target;
        _duration = duration;
        _properties = config.Properties.ToList();
        _onComplete = config.OnComplete;
    }

    bool TargetGone
    {
        get
        {
            Object o = _target as Object;
            return !ReferenceEquals(o, null) && o == null;
        }
    }

    internal bool Ended(float deltaTime)
    {
        if (TargetGone)
            return true;
        if (_setters == null)
            _setters = _properties.Select(p => p(_target)).ToList();
        _elapsed += deltaTime;
        float k = _duration > 0f ? Mathf.Clamp01(_elapsed / _duration) : 1f;
        foreach (Action<float> set in _setters)
            set(k);
        return k >= 1f;
    }

    internal void Complete()
    {
        if (!TargetGone && _onComplete != null)
            _onComplete(this);
    }
}
