// Stand-in for the NGUI plug-in's TweenPosition, TweenScale, TweenColor and TweenAlpha.
using UnityEngine;

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    protected override void OnUpdate(float factor)
    {
        transform.localPosition = from + (to - from) * factor;
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition tween = Begin<TweenPosition>(go, duration);
        tween.from = go.transform.localPosition;
        tween.to = pos;
        return tween;
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    protected override void OnUpdate(float factor)
    {
        transform.localScale = from + (to - from) * factor;
    }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale tween = Begin<TweenScale>(go, duration);
        tween.from = go.transform.localScale;
        tween.to = scale;
        return tween;
    }
}

// Tints the widget on its object, else the material of its renderer.
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    Color value
    {
        get
        {
            UIWidget widget = GetComponent<UIWidget>();
            // Only a widget or a renderer's material is used here; NGUI's TweenColor also tints a
            // Light and a SpriteRenderer.
            return widget != null ? widget.color : GetComponent<Renderer>().material.color;
        }
        set
        {
            UIWidget widget = GetComponent<UIWidget>();
            if (widget != null)
                widget.color = value;
            else
                GetComponent<Renderer>().material.color = value;
        }
    }

    protected override void OnUpdate(float factor)
    {
        value = new Color(from.r + (to.r - from.r) * factor, from.g + (to.g - from.g) * factor, from.b + (to.b - from.b) * factor, from.a + (to.a - from.a) * factor);
    }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor tween = Begin<TweenColor>(go, duration);
        tween.from = tween.value;
        tween.to = color;
        return tween;
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    protected override void OnUpdate(float factor)
    {
        // Only a UIWidget on this object fades here; NGUI's TweenAlpha drives any UIRect, so a
        // UIPanel too.
        GetComponent<UIWidget>().alpha = from + (to - from) * factor;
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha tween = Begin<TweenAlpha>(go, duration);
        tween.from = go.GetComponent<UIWidget>().alpha;
        tween.to = alpha;
        return tween;
    }
}
