/*
 * Full-screen fade overlay, found in the scene or else created under the ScreenPanel. Its UISprite
 * is stretched over that panel, and Fade tweens the sprite's alpha and then calls back.
 */
using System;
using UnityEngine;

namespace Universal.NGUI
{
    [RequireComponent(typeof(UISprite))]
    public class ScreenFader : MonoBehaviour
    {
        static ScreenFader _instance;

        UISprite _sprite;

        public static ScreenFader Instance()
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<ScreenFader>();
                if (_instance == null)
                {
                    var go = new GameObject("ScreenFader");
                    go.transform.parent = ScreenPanel.Instance().Panel.transform;
                    _instance = go.AddComponent<ScreenFader>();
                }
            }
            return _instance;
        }

        void Awake()
        {
            _sprite = GetComponent<UISprite>();
            _sprite.SetAnchor(ScreenPanel.Instance().Panel.gameObject);
        }

        public float FadeValue
        {
            set { _sprite.alpha = value; }
        }

        public void Fade(float from, float to, float duration, Action onDone)
        {
            // The start alpha is set first, because TweenAlpha.Begin reads the current alpha as
            // its from value.
            FadeValue = from;
            TweenAlpha tween = TweenAlpha.Begin(gameObject, duration, to);
            // Begin reuses the TweenAlpha already on this object, so clearing here keeps an
            // earlier fade's callback from firing when this fade ends.
            tween.onFinished.Clear();
            tween.onFinished.Add(new EventDelegate(() =>
            {
                if (onDone != null)
                {
                    onDone();
                }
            }));
        }
    }
}
