/*
 * Finds level tiles where an asset may be placed, spawns the asset there and records which tiles
 * it covers. TargetLayers caches five layers of the current level in a static list, which Clear
 * drops. The public PlacePossibles removes the parent's old children, runs every tiled object in
 * those layers through Plant, then plays an optional sound. Plant filters each tile by the
 * caller's tag predicate and by its distance from the active unit and, outside offline mode, the
 * enemy. It positions the asset by tile kind and attaches a ReferenceList of affected tiles, which
 * Fire and TNT later read.
 */
using System;
using System.Collections.Generic;

using LeopotamGroup.FX;

using Common;
using Universal.Common;
using Universal.Patterns;

using TiledObjects.MovingObjects;
using LevelBuilder;
using GamePlay;

namespace TiledObjects
{
	[Serializable]
	public class DestructiveTiledObject : TiledObject
	{
		#region Fields
		/// <summary>
		/// Static, so one list is shared by this class and every subclass; it stays null until
		/// TargetLayers is first read.
		/// </summary>
		static private List<Layer> _targetLayers;
		#endregion

		#region Properties
		static public List<Layer> TargetLayers
		{
			get
			{
				// Built once, so the list keeps pointing at the layers of whichever level was
				// current then, until Clear resets it. Entries may be null; the private
				// PlacePossibles skips them.
				if (_targetLayers == null){
					_targetLayers = new List<Layer>();
					_targetLayers.Add( SingletonBehaviour<Game>.Instance.CurrentLevel.Platforms );
					_targetLayers.Add( SingletonBehaviour<Game>.Instance.CurrentLevel.Ladders );
					_targetLayers.Add( SingletonBehaviour<Game>.Instance.CurrentLevel.Stairs );
					_targetLayers.Add( SingletonBehaviour<Game>.Instance.CurrentLevel.Props );
					_targetLayers.Add( SingletonBehaviour<Game>.Instance.CurrentLevel.Blocks );
				}
				return _targetLayers;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Call between levels so the next TargetLayers read rebuilds the list from the new current
		/// level.
		/// </summary>
		static public void Clear()
		{
			if (_targetLayers != null) {
				_targetLayers.Clear();
				_targetLayers = null;
			}
		}

		static public void PlacePossibles(UnityEngine.Transform parent, string assetPath, string placingSound, Predicate<string> match, bool isTransparent) {
			// Previous candidates are destroyed first, so repeated calls replace the markers
			// instead of stacking them.
			parent.DestroyChildren();
			foreach (Layer l in TargetLayers) {
				PlacePossibles(l, parent, assetPath, match, isTransparent);
			}
			if (!string.IsNullOrEmpty(placingSound)) {
				SoundManager.Instance.PlayFX(placingSound);
			}
		}

		static private void PlacePossibles(Layer layer, UnityEngine.Transform parent, string assetPath, Predicate<string> match, bool isTransparent){
			if (layer == null) {
				return;
			}
			TiledObject[] tiledObjects = layer.transform.GetComponentsInChildren<TiledObject>();
			foreach(TiledObject tiledObject in tiledObjects){
				Plant(tiledObject, parent, assetPath, match, isTransparent);
			}
		}

		/// <summary>
		/// A tile counts as far enough only if it is more than 1.1 units from the player and from
		/// the enemy. A missing enemy counts as far. Example: a tile 1.0 unit from the player
		/// returns false.
		/// </summary>
		static private bool FarEnough(UnityEngine.Transform player, UnityEngine.Transform enemy, TiledObject tiledObject)
		{
			bool farEnoughYou = (UnityEngine.Mathf.Abs(UnityEngine.Vector3.Distance(player.position, tiledObject.transform.position)) > 1.1f);
			bool farEnoughEnemy = (enemy == null || UnityEngine.Mathf.Abs(UnityEngine.Vector3.Distance(enemy.position, tiledObject.transform.position)) > 1.1f);
			return farEnoughYou && farEnoughEnemy;
		}

		static public UnityEngine.GameObject Plant(TiledObject tiledObject, UnityEngine.Transform parent, string assetPath, Predicate<string> match, bool transparent)
		{
			if (tiledObject == null) {
				UnityEngine.Debug.Log("Can't plant.");
				return null;
			}
			bool planted = false;
			// The integer overload excludes the upper bound, so rand is in 1..99; an odd value
			// mirrors a ladder asset.
			int rand = UnityEngine.Random.Range(1, 100);
			UnityEngine.Transform player = SingletonBehaviour<Game>.Instance.ActiveUnit.transform;
			UnityEngine.GameObject go = null;
			// With no parent given, assets go under the active unit's match controller
			// PowerupsPlaceHolders.
			if (parent == null) {
				parent = SingletonBehaviour<Game>.Instance.ActiveUnit.GetController ().MatchController.PowerupsPlaceHolders;
			}
			UnityEngine.Transform enemy = null;
			// The enemy is only looked up outside offline mode; when it stays null, FarEnough
			// ignores it.
			if( Game.PlayMode != Game.Mode.Offline ){
				enemy = SingletonBehaviour<Match>.Instance.EnemyPlayer.transform;
			}
			if(match( tiledObject.tag ) && FarEnough(player, enemy, tiledObject)) {
				List<TiledObject> props = new List<TiledObject>();
				// For a platform, nearby props and fences are gathered so they are referenced, and
				// therefore affected, along with it.
				if (Tags.IsPlatform (tiledObject.tag)) {
					go = Factory.CreateAssetAtPath<UnityEngine.GameObject>( assetPath );
					go.transform.position = tiledObject.transform.position;
					planted = true;
					Layer.GetCloseTiledObjects(tiledObject, SingletonBehaviour<Game>.Instance.CurrentLevel.Props, props );
					Layer.GetCloseTiledObjects(tiledObject, SingletonBehaviour<Game>.Instance.CurrentLevel.Fences, props );
				}
				List<TiledObject> allLadders = null;
				// Only a ladder's bottom tile is handled. Every segment of that ladder must be
				// clear of both units, otherwise this ladder gets no asset.
				if (Tags.IsLadder (tiledObject.tag) && Tags.IsLadderBottom (tiledObject.tag)) {
					allLadders = Layer.GetLadders(tiledObject);
					if(allLadders == null || allLadders.Count == 0){
						return go;
					}
					foreach(TiledObject ladder in allLadders){
						if(!FarEnough(player, enemy, ladder)){
							return go;
						}
					}
					go = Factory.CreateAssetAtPath<UnityEngine.GameObject>( assetPath );
					// Moves the asset half a unit against the tile's facing and copies its
					// rotation and scale, so it sits flat on the ladder.
					go.transform.position = tiledObject.transform.position - ((tiledObject.transform.TransformDirection( UnityEngine.Vector3.forward )))*0.5f;
					go.transform.rotation = tiledObject.transform.rotation;
					go.transform.localScale = tiledObject.transform.localScale;
					if(rand %2 ==1){
						go.transform.FlipX();
					}
					planted = true;
				}
				
				if (Tags.IsStairs (tiledObject.tag)) {
					go = Factory.CreateAssetAtPath<UnityEngine.GameObject>( assetPath );
					// Stairs get the asset half a unit above them. With a negative x scale
					// (mirrored stairs), the grandchild is turned 90 degrees about Y.
					go.transform.position = tiledObject.transform.position + UnityEngine.Vector3.up*0.5f;
					go.transform.rotation = tiledObject.transform.rotation;
					go.transform.localScale = tiledObject.transform.localScale;
					if( go.transform.localScale.x < 0 ){
						go.transform.GetChild(0).GetChild(0).localRotation =  UnityEngine.Quaternion.Euler(0, 90, 0);
					}
					planted = true;
				}
				
				if (Tags.IsBlock (tiledObject.tag)) {
					go = Factory.CreateAssetAtPath<UnityEngine.GameObject>( assetPath );
					// Blocks get the asset one full unit above the tile.
					go.transform.position = tiledObject.transform.position + UnityEngine.Vector3.up*1f;
					go.transform.rotation = tiledObject.transform.rotation;
					go.transform.localScale = tiledObject.transform.localScale;
					planted = true;
				}

				// Element 0 of the reference list is always the tile itself, followed by any
				// ladder segments and then props and fences. Fire and TNT choose their effect from
				// element 0's tag.
				if(planted){
					ReferenceList references = go.AddComponent<ReferenceList>();
					references.Objects.Add(tiledObject.gameObject);
					if(allLadders != null)
					{foreach(TiledObject ladder in allLadders){
							references.Objects.Add(ladder.gameObject);
						}}
					foreach(TiledObject p in props)
					{
						references.Objects.Add(p.gameObject);
					}
					go.transform.parent = parent;
				}
			}
			if (go != null) {
				go.transform.parent = parent;
				// Transparent placement sets alpha to 0.5, making the asset a see-through
				// candidate marker.
				if(transparent){
					go.SetMaterialAlpha( 0.5f );
				}
            }
			return go;
		}
		#endregion
	}
}
