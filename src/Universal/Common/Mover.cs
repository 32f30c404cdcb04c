using System;
using UnityEngine;

namespace Universal.Common
{
    public static class Mover
    {
        // Moves the transform by delta (its local position, or its position) over the duration, then calls onDone.
        public static void MoveBy(Transform target, Vector3 delta, float duration, Action onDone, bool isLocal)
        {
            GoTweenConfig config = isLocal ? new GoTweenConfig().localPosition(delta, true) : new GoTweenConfig().position(delta, true);
            Go.to(target, duration, config.onComplete(tween =>
            {
                if (onDone != null)
                {
                    onDone();
                }
            }));
        }
    }
}
