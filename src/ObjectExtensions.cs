/*
 * Detaches the object before destroying it at once, so the old parent stops listing it straight
 * away; null does nothing.
 */
using System;
using UnityEngine;

public static class ObjectExtensions 
{
	public static void DestroyImmediateSafe( GameObject go )
	{
		if(go != null)
		{
			go.transform.parent = null;
			UnityEngine.Object.DestroyImmediate( go );
		}
	}
}
