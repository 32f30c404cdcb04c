/*
 * Moves its object by Direction once, Delay seconds after Start, using a TweenPosition that it
 * finds or adds and keeps disabled until then.
 */
using System.Collections;
using Common;
using UnityEngine;
using Universal.Patterns;

namespace UI.MainScreen
{
    public class DelayedTween : MonoBehaviour
    {
        public float Delay = 1.0f;
        public float Duration = 1.0f;
        public Vector3 Direction;

        private TweenPosition _positionTweener;

        private void Awake()
        {
            _positionTweener = GetComponent<TweenPosition>();
            if (_positionTweener == null)
            {
                _positionTweener = gameObject.AddComponent<TweenPosition>();
            }

            // Duration is read only here, so later changes to the field have no effect. Disabling
            // the tween keeps it from playing on its own.
            _positionTweener.duration = Duration;
            _positionTweener.enabled = false;
        }

        private IEnumerator Start()
        {
            yield return Globals.Instance.NextFrameWaiter;
            yield return new WaitForSeconds(Delay);

            // The start point is taken after both waits, so any movement during that time is kept.
            _positionTweener.from = transform.position;
            _positionTweener.to = transform.position + Direction;

            // Enabling the tween starts its movement from the captured point.
            _positionTweener.enabled = true;
        }
    }
}
