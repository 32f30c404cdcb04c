using UnityEngine;

namespace Universal.Core
{
    public class BaseBehaviour : MonoBehaviour
    {
        public Transform CachedTransform { get; protected set; }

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
