/*
 * Places glue assets on metal platforms and ladders of the current level. The public
 * PlacePossibles scans the Platforms and Ladders layers. It keeps metal tiles more than 1 unit
 * from the active unit and, outside offline mode, the enemy, and passes each to Create with a
 * running number. Create skips spots that already hold a Slime under the match controller's
 * PowerUps. It places the platform or ladder variant, parents it and makes it half transparent.
 */
using System;

using LeopotamGroup.FX;

using Common;
using GamePlay;
using LevelBuilder;

using Universal.Common;

using Universal.Patterns;

using BattleScene;
namespace TiledObjects
{
	[Serializable]
	public class Slime : TiledObject
	{
		#region Fields
		//Number of Traps placement to the slime
		public int AvailableTraps = 2;
		#endregion

		#region Methods
		static public void PlacePossibles(UnityEngine.Transform parent){
			Layer l = SingletonBehaviour<Game>.Instance.CurrentLevel.Platforms;
			PlacePossibles(l, parent);
			l = SingletonBehaviour<Game>.Instance.CurrentLevel.Ladders;
			PlacePossibles(l, parent);
		}

		static private void PlacePossibles(Layer layer, UnityEngine.Transform parent){
			TiledObject[] tiledObjects = layer.transform.GetComponentsInChildren<TiledObject>();
			// rand starts in 1..99 and rises by one for each scanned tile, skipped tiles included,
			// so neighbouring ladders alternate variants. Example: start at 4, and the first
			// ladder gets Ladder_Glue_1 unflipped while the next gets Ladder_Glue_2 flipped.
			int rand = UnityEngine.Random.Range(1, 100);
			UnityEngine.Transform player = SingletonBehaviour<Game>.Instance.ActiveUnit.transform;
			UnityEngine.Transform enemy = null;
			if( Game.PlayMode != Game.Mode.Offline ){
				enemy = SingletonBehaviour<Match>.Instance.EnemyPlayer.transform;
			}
			foreach(TiledObject tiledObject in tiledObjects){
				if(Tags.IsMetal (tiledObject.tag) && UnityEngine.Mathf.Abs(UnityEngine.Vector3.Distance(player.position, tiledObject.transform.position)) > 1.0f
				   && (enemy == null || UnityEngine.Mathf.Abs(UnityEngine.Vector3.Distance(enemy.position, tiledObject.transform.position)) > 1.0f)){
					Create(tiledObject, parent, rand);
				}
				rand++;
			}
		}

		static public UnityEngine.GameObject Create(TiledObject tiledObject, UnityEngine.Transform parent, int rand = 0){
			// A null parent falls back to PowerUps of the first MatchController found.
			if( parent == null ){
				parent = UnityEngine.Object.FindObjectOfType<MatchController>().PowerUps;
			}
			UnityEngine.GameObject go = null;
			// The duplicate check always looks under PowerUps, whichever parent was passed.
			// Vector3 equality is approximate, so near-identical positions also count as occupied.
			Slime[] slimes = UnityEngine.Object.FindObjectOfType<MatchController>().PowerUps.GetComponentsInChildren<Slime>();
			if (Tags.IsPlatform (tiledObject.tag) && tiledObject.Size.x == 2) {//Just for 2 - 1 platforms
				if(Array.Exists(slimes, sl => sl.transform.position == tiledObject.transform.position)){
					return null;
				}
				go = Factory.CreateAssetAtPath<UnityEngine.GameObject>( "Platform_Glue" );
				go.transform.position = tiledObject.transform.position;
			}
			
			if (Tags.IsLadder (tiledObject.tag)) {
				// The same half-unit offset against the tile's facing is used for ladders in
				// DestructiveTiledObject.
				UnityEngine.Vector3 targetPos = tiledObject.transform.position - ((tiledObject.transform.TransformDirection( UnityEngine.Vector3.forward )))*0.5f;
				if(Array.Exists(slimes, sl => sl.transform.position == targetPos)){
					return null;
				}
				go = Factory.CreateAssetAtPath<UnityEngine.GameObject>( rand %2 == 0 ? "Ladder_Glue_1" : "Ladder_Glue_2");
				go.transform.localScale = tiledObject.transform.localScale;
				go.transform.rotation = tiledObject.transform.rotation;
				go.transform.position = targetPos;
				if(rand %2 ==1){
					go.transform.FlipX();
				}
			}

			if (go != null) {
				go.transform.parent = parent;
				// Glue always ends at alpha 0.5, whatever the caller wants.
				go.SetMaterialAlpha( 0.5f );
            }
			return go;
		}
		#endregion
	}
}
