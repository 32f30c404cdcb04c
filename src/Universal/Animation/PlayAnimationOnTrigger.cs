/*
 * Starts every UITweener on this object and its children, forward or in reverse, then raises
 * OnAnimationStartedEvent with the direction. The event fires once the tweens have been started,
 * not when they end.
 */
using System;
using UnityEngine;
using Universal.Common.CustomTypes;

namespace Universal.Animation
{
    public class PlayAnimationOnTrigger : MonoBehaviour
    {
        public event Action<Direction> OnAnimationStartedEvent;

        public void PlayForward()
        {
            Play(Direction.Forward);
        }

        public void PlayBackward()
        {
            Play(Direction.Backward);
        }

        void Play(Direction direction)
        {
            // Tweens on inactive child objects are skipped, because includeInactive defaults to
            // false here.
            foreach (UITweener tween in GetComponentsInChildren<UITweener>())
            {
                if (direction == Direction.Forward)
                {
                    tween.PlayForward();
                }
                else
                {
                    tween.PlayReverse();
                }
            }

            if (OnAnimationStartedEvent != null)
            {
                OnAnimationStartedEvent(direction);
            }
        }
    }
}
