/*
 * Base component that caches its Transform in Awake and gives subclasses an OnAwake hook, so they
 * add start-up work without replacing Awake.
 */
using UnityEngine;

namespace Universal.Core
{
    public class BaseBehaviour : MonoBehaviour
    {
        Transform _cachedTransform;

        public Transform CachedTransform
        {
            get
            {
                // Fills the cache when it is read before Awake has run.
                if (_cachedTransform == null)
                {
                    _cachedTransform = transform;
                }
                return _cachedTransform;
            }
            protected set { _cachedTransform = value; }
        }

        void Awake()
        {
            CachedTransform = transform;
            OnAwake();
        }

        protected virtual void OnAwake()
        {
        }
    }
}
