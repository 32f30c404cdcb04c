// Stand-in for the NGUI plug-in's UITweener: moves a value from its start to its end over frames, once, in a loop or back and forth.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Style
    {
        Once,
        Loop,
        PingPong
    }

    public Style style = Style.Once;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();
    float _factor;
    float _direction = 1f;

    protected abstract void OnUpdate(float factor);

    protected static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T tween = go.GetComponent<T>();
        if (tween == null)
            tween = go.AddComponent<T>();
        tween.duration = duration;
        tween.style = Style.Once;
        tween._factor = 0f;
        tween._direction = 1f;
        tween.enabled = true;
        return tween;
    }

    void Update()
    {
        // Progress here is linear in scaled Time.deltaTime; NGUI's UITweener by default ignores
        // time scale and shapes the factor with its animationCurve.
        _factor += (duration > 0f ? Time.deltaTime / duration : 1f) * _direction;
        if (style == Style.Loop && _factor > 1f)
        {
            _factor -= Mathf.Floor(_factor);
        }
        else if (style == Style.PingPong && (_factor > 1f || _factor < 0f))
        {
            _factor = _factor > 1f ? 2f - _factor : -_factor;
            _direction = -_direction;
        }
        else if (style == Style.Once && (_factor >= 1f || _factor <= 0f))
        {
            _factor = Mathf.Clamp01(_factor);
            OnUpdate(_factor);
            enabled = false;
            EventDelegate.Execute(onFinished);
            return;
        }
        OnUpdate(_factor);
    }

    public void PlayForward()
    {
        Play(1f);
    }

    public void PlayReverse()
    {
        Play(-1f);
    }

    void Play(float direction)
    {
        _direction = direction;
        enabled = true;
    }

    public void ResetToBeginning()
    {
        _factor = _direction < 0f ? 1f : 0f;
        OnUpdate(_factor);
    }
}
