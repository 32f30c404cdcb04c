// Stand-in for the GoKit tween plug-in: the extension methods the game calls.
using UnityEngine;

public static class GoKitTweenExtensions
{
    public static GoTween positionTo(this Transform self, float duration, Vector3 endValue, bool isRelative = false)
    {
        return Go.to(self, duration, new GoTweenConfig().position(endValue, isRelative));
    }

    public static GoTween colorTo(this Material self, float duration, Color endValue)
    {
        return Go.to(self, duration, new GoTweenConfig().Add(target =>
        {
            Color start = self.color;
            return k => self.color = Color.Lerp(start, endValue, k);
        }));
    }
}
