/*
 * Rectangle helpers that normalise corners and test whether a point lies inside.
 */
using UnityEngine;

public static class RectExtensions
{
    static Rect _cachedRect = new Rect();

    /// <summary>
    /// Puts the corners in order on each axis, for example min (3,1) and max (0,5) become (0,1) and
    /// (3,5).
    /// </summary>
    public static void AdjustRect(ref Vector2 min, ref Vector2 max)
    {
        Vector2 aMin = new Vector2(min.x, min.y);
        Vector2 aMax = new Vector2(max.x, max.y);

        min.x = Mathf.Min(aMin.x, aMax.x);
        min.y = Mathf.Min(aMin.y, aMax.y);
        max.x = Mathf.Max(aMin.x, aMax.x);
        max.y = Mathf.Max(aMin.y, aMax.y);
    }

    public static bool ContainsWorldCoordinate ( Vector2 min, Vector2 max, Vector2 pos )
    {
        // Every call reuses one static Rect instead of building a new one.
        _cachedRect.min = min;
        _cachedRect.max = max;

        // With allowInverse true, the test also works when min and max are reversed.
        return _cachedRect.Contains(pos, true);
    }
}
