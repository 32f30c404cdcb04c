/*
 * GameObject helpers for material alpha and layers.
 */
using UnityEngine;

public static class GameObjectExtensions
{
	/// <summary>
	/// Uses the renderer on the object or else one on its children. The alpha goes on the shared
	/// material, so every renderer that uses it changes too.
	/// </summary>
	public static void SetMaterialAlpha( this GameObject go, float value )
	{
		MeshRenderer r = go.GetComponent<MeshRenderer>();
		if(r == null)
			r = go.GetComponentInChildren<MeshRenderer>();
		if(r == null)
		{
			Debug.Log("Unable to find renderer in " + go.name);
			return;	
		}

		Material m = r.sharedMaterial;			
		m.color = new Color(m.color.r, m.color.g, m.color.b, value);
	}

	/// <summary>
	/// Returns 0 when there is no renderer, the same as a fully transparent material.
	/// </summary>
	public static float GetMaterialAlpha(this GameObject go)
	{
		MeshRenderer r = go.GetComponent<MeshRenderer>();
		if(r == null)
			r = go.GetComponentInChildren<MeshRenderer>();
		if(r == null)
		{
			Debug.Log("Unable to find renderer in " + go.name);
			return 0f;
		}
	
		return r.sharedMaterial.color.a;
	}

	/// <summary>
	/// Walks depth-first, so every descendant at any depth gets the layer.
	/// </summary>
	public static void SetLayerRecursively(this GameObject go, int layer)
	{
		go.layer = layer;
		foreach (Transform child in go.transform)
			child.gameObject.SetLayerRecursively(layer);
	}
}
