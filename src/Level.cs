/*
 * Sets up a Unity level: on Awake it finds its named Layer objects, and on Start it unloads unused
 * assets and fits trigger BoxColliders onto the tiled objects of the map's Platforms, Ladders and
 * Stairs layers. Two static setups size those colliders, one for gameplay and one for the AI grid,
 * and both call the same per-layer helper. A float.MinValue component in a size or center argument
 * means "keep this axis as it is".
 */
using UnityEngine;
using System.Collections.Generic;
using LevelBuilder;
using TiledObjects;
using TiledObjects.Props;

public class Level : MonoBehaviour
{
	public const int FirstLevelIndex = 4;

    public Layer Platforms { get; private set; }
	public Layer Ladders { get; private set; }
	public Layer Stairs { get; private set; }
	public Layer Fences { get; private set; }
	public Layer Towers { get; private set; }
	public Layer Props { get; private set; }
	public Layer Blocks { get; private set; }

    /// <summary>
    /// Built on first read of AllTiledObjects and not rebuilt afterwards.
    /// </summary>
    List<TiledObject> _allTiledObjects;
	public Artefact Artefact;

	/// <summary>
	/// Includes Platforms, Ladders, Stairs, Props and Blocks, so ResolveLevelLayers must have run
	/// before the first read.
	/// </summary>
	public List<TiledObject> AllTiledObjects
	{
		get
		{
			CacheAllTiledObjects();
			return _allTiledObjects;
		}
	}

    public void ResolveLevelLayers()
    {
        Platforms = Names.FindComponentOfName<Layer>("Platforms", true);
        Ladders = Names.FindComponentOfName<Layer>("Ladders", true);
        Stairs = Names.FindComponentOfName<Layer>("Stairs", false);
        Fences = Names.FindComponentOfName<Layer>("Fences", false);
        Towers = Names.FindComponentOfName<Layer>("Towers", true);
        Props = Names.FindComponentOfName<Layer>("Props", true);
        Blocks = Names.FindComponentOfName<Layer>("Blocks", true);   
    }
	
	void CacheAllTiledObjects()
	{
		// Later changes to the layers are not picked up, because the list is filled only while it
		// is null.
		if (_allTiledObjects == null)
		{
			_allTiledObjects = new List<TiledObject>();
			_allTiledObjects.AddRange(Platforms.GetTiledObjects());
			_allTiledObjects.AddRange(Ladders.GetTiledObjects());
			_allTiledObjects.AddRange(Stairs.GetTiledObjects());
			_allTiledObjects.AddRange(Props.GetTiledObjects());
			_allTiledObjects.AddRange(Blocks.GetTiledObjects());
		}
	}

    void Awake()
    {
        ResolveLevelLayers();	
    }
	
	/// <summary>
	/// Runs after Awake, so the layers are already resolved here.
	/// </summary>
	void Start()
	{
		Resources.UnloadUnusedAssets();
		
		PrepareSceneCollidersForGamePlay();
	}

    static void RemoveBoxColliderFromLayer(Layer layer)	
	{
        TiledObject[] tobjs = layer.transform.GetComponentsInChildren<TiledObject>();
		foreach (var tobj in tobjs)
		{
			BoxCollider box = tobj.GetComponent<BoxCollider>();
            if (box != null)
			{
				// DestroyImmediate removes the component at once, so the child search below cannot
				// find it again and finds the next collider instead.
				GameObject.DestroyImmediate(box);
			}
			
            // Only one collider from the children is removed for each tiled object.
            box = tobj.GetComponentInChildren<BoxCollider>();
            if (box != null)
            {
                GameObject.DestroyImmediate(box);
            }
		}	
	}

	static void AssignBoxColliderToLayer(Layer layer, Vector3 boxSizeArg, Vector3 boxCenter)
	{
        TiledObject[] tobjs = layer.transform.GetComponentsInChildren<TiledObject>();
		foreach (var tobj in tobjs)
		{
			BoxCollider box = tobj.GetComponent<BoxCollider>();
			// A new collider starts at the absolute value of the object's Size on each axis.
			if (box == null)
			{			
				box = tobj.gameObject.AddComponent<BoxCollider>();
				box.size = new Vector3(Mathf.Abs(tobj.Size.x), Mathf.Abs(tobj.Size.y), Mathf.Abs(tobj.Size.z));
			}

			
			// Each axis is handled on its own, and sizes are forced positive. For example, an
			// argument of (MinValue, 1, MinValue) on a box of (2, 3, -4) gives (2, 1, 4).
			Vector3 boxSize = new Vector3(boxSizeArg.x == float.MinValue ? Mathf.Abs(box.size.x) : Mathf.Abs(boxSizeArg.x), 
				boxSizeArg.y == float.MinValue ? Mathf.Abs(box.size.y) : Mathf.Abs(boxSizeArg.y), 
				boxSizeArg.z == float.MinValue ? Mathf.Abs(box.size.z) : Mathf.Abs(boxSizeArg.z));
			box.size = boxSize;
			box.center = new Vector3(boxCenter.x == float.MinValue ? box.center.x : boxCenter.x, 
				boxCenter.y == float.MinValue ? box.center.y : boxCenter.y, 
				boxCenter.z == float.MinValue ? box.center.z : boxCenter.z);			
			// Every collider touched here becomes a trigger, including ones that already existed.
			box.isTrigger = true;	
		}
	}
	
	public static void PrepareSceneCollidersForAIGrid()
	{
        Map map = Map.Instance;
		Layer[] layers = map.transform.GetComponentsInChildren<Layer>();
		foreach (var layer in layers)
		{
			if (layer.name == "Platforms")
			{
				// Platforms get a thinner box of 0.8, shifted down by 0.75. Ladders get a fixed
				// size and center.
				AssignBoxColliderToLayer(layer, new Vector3(float.MinValue, 0.8f, float.MinValue), new Vector3(float.MinValue, -0.75f, float.MinValue));
			}

			if (layer.name == "Ladders")
			{
				AssignBoxColliderToLayer(layer, new Vector3(1, 0.25f, .5f), new Vector3(0, 0, -0.8f));
			}
		}
	}
	
	public static void PrepareSceneCollidersForGamePlay()
	{
        Map map = Map.Instance;
		Layer[] layers = map.transform.GetComponentsInChildren<Layer>();
		foreach (var layer in layers)
		{
			if (layer.name == "Platforms")
			{
				AssignBoxColliderToLayer(layer, new Vector3(float.MinValue, 1.0f, float.MinValue), new Vector3(float.MinValue, 0, float.MinValue));
			}
			if (layer.name == "Ladders")
			{
				AssignBoxColliderToLayer(layer, new Vector3(float.MinValue, 1, float.MinValue), new Vector3(float.MinValue, float.MinValue, float.MinValue));
			}
			if (layer.name == "Stairs")
			{
				// Stairs colliders are removed first, so the new ones are rebuilt from each
				// object's Size with no axis overridden.
				RemoveBoxColliderFromLayer(layer);
				AssignBoxColliderToLayer(layer, new Vector3(float.MinValue, float.MinValue, float.MinValue), new Vector3(float.MinValue, float.MinValue, float.MinValue));
			}
		}
	}
}
