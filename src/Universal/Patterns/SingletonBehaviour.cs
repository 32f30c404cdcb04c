/*
 * Base for components meant to exist once. Instance finds the scene's T or creates one; Awake
 * keeps the first copy and removes later ones; OnDestroy clears the record so the next access
 * builds anew. Subclasses use OnAwake and OnDestruct.
 */
using UnityEngine;
using Universal.Core;

namespace Universal.Patterns
{
    public abstract class SingletonBehaviour<T> : BaseBehaviour where T : SingletonBehaviour<T>
    {
        static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null)
                    {
                        // The result is not stored here, because AddComponent runs Awake at once,
                        // and Awake sets _instance before the return below.
                        new GameObject(typeof(T).Name).AddComponent<T>();
                    }
                }
                return _instance;
            }
        }

        public static bool IsInstanceCreated()
        {
            return _instance != null;
        }

        void Awake()
        {
            if (_instance != null && _instance != this)
            {
                // Destroys only the duplicate component, not its object.
                Destroy(this);
                return;
            }
            _instance = (T)this;
            CachedTransform = transform;
            OnAwake();
        }

        void OnDestroy()
        {
            if (_instance == this)
            {
                OnDestruct();
                _instance = null;
            }
        }

        protected virtual void OnDestruct()
        {
        }

        public void MarkGlobal()
        {
            DontDestroyOnLoad(gameObject);
        }

        public void Touch()
        {
        }
    }
}
