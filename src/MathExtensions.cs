using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public static class MathExtensions 
{
	public static void Wrap(ref float value, float min, float max)
	{
		if (value > max)
			value = min;
		else if (value < min)
			value = max; 
	}

	public static bool WithinRange(float value, float min, float max)
	{
		return value <= max && value >= min;
	}

    public static bool WithinRangeExactly(float value, float min, float max)
    {
        return value < max && value >= min;
    }

	public static T GetClosest<T> ( Vector3 position, IEnumerable<T> objects ) where T : Component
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
