/*
 * Provides one loading indicator sprite on the screen panel. Instance returns the cached object,
 * else finds one in the scene, else instantiates the "LoadingIndicator" resource prefab under the
 * ScreenPanel's panel with zero position and unit scale. Visibility goes through sprite alpha and
 * can be turned off after a delay. OnDestroy clears the cache so the next call finds or creates
 * another.
 */
using UnityEngine;
using System.Collections;

namespace Universal.NGUI
{

    public class LoadingIndicator : MonoBehaviour
    {
        private const string LoadingIndicatorPath = "LoadingIndicator";
        static LoadingIndicator _instance;

        UISprite _sprite;

        public static LoadingIndicator Instance()
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<LoadingIndicator>();
                if (_instance == null)
                {
                    var prefab = Resources.Load<LoadingIndicator>(LoadingIndicatorPath);
                    _instance = Instantiate(prefab);
                    _instance.transform.parent = ScreenPanel.Instance().Panel.transform;
                    _instance.transform.localPosition = Vector3.zero;
                    _instance.transform.localScale = Vector3.one;
                    _instance.name = prefab.name;
                }
            }
            return _instance;
        }

        void Awake()
        {
            _sprite = GetComponent<UISprite>();
            // Anchored to the panel with offsets of -10 and 10, the sprite extends 10 units past
            // each panel edge.
            _sprite.SetAnchor(ScreenPanel.Instance().Panel.gameObject, -10, -10, 10, 10);
        }

        public bool Visible
        {
            // Reads true only if alpha is above zero and both this object and the screen panel are
            // active; setting true restores alpha but activates neither.
            get { return _sprite.alpha > 0f && gameObject.activeSelf && ScreenPanel.Instance().gameObject.activeSelf; }
            set { _sprite.alpha = value ? 0.588f : 0f; }
        }

        public void SetHiddenDelayed(float seconds)
        {
            StartCoroutine(SetHiddenDelayedRoutine(seconds));
        }

        IEnumerator SetHiddenDelayedRoutine(float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Visible = false;
        }

        void OnDestroy()
        {
            _instance = null;
        }
    }
}
