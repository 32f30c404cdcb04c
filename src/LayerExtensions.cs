/*
 * Builds layer masks from a layer name; an unknown name gives index -1, and 1 << -1 shifts by 31,
 * which is int.MinValue.
 */
using UnityEngine;

public static class LayerExtensions 
{
	public static int GetMaskForOnly(string name)
	{
		return 1 << LayerMask.NameToLayer (name);
	}		

	public static int GetMaskForAllBut(string name)
	{
		int layerMask = 1 << LayerMask.NameToLayer(name);
		layerMask = ~layerMask;
		return layerMask;
	}
}
