/*
 * Range and wrap checks for numbers, plus a search for the closest component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class MathExtensions 
{
	/// <summary>
	/// Jumps to the opposite bound instead of wrapping by modulo: with min 0 and max 360, 361
	/// becomes 0 and -5 becomes 360.
	/// </summary>
	public static void Wrap(ref float value, float min, float max)
	{
		if (value > max)
			value = min;
		else if (value < min)
			value = max; 
	}

	/// <summary>
	/// Both bounds count as inside.
	/// </summary>
	public static bool WithinRange(this float value, float min, float max)
	{
		return value <= max && value >= min;
	}

	public static bool WithinRange(this int value, float min, float max)
	{
		return WithinRange((float)value, min, max);
	}

    /// <summary>
    /// Half-open range: min is inside and max is not, so 1 is outside [0, 1).
    /// </summary>
    public static bool WithinRangeExactly(this float value, float min, float max)
    {
        return value < max && value >= min;
    }

	/// <summary>
	/// Returns null for an empty sequence; when distances tie, the first object found is kept.
	/// </summary>
	public static T GetClosest<T> ( this Vector3 position, IEnumerable<T> objects ) where T : Component
	{
		float minDist = float.MaxValue;
		float dist;
		T result = null;
		foreach(T t in objects)
		{
			dist = Mathf.Abs(Vector3.Distance(t.transform.position, position));
			if (dist < minDist) 
			{
				minDist = dist;
				result = t;
			}
		}
		return result;
	}
}
