/*
 * Plants and detonates TNT. PlantTNT runs Plant on the tile closest to a position, excluding
 * metal, then explodes the result immediately. ActivateExplosionPlaceHolder instead takes the
 * nearest existing TNT marker under PowerupsPlaceHolders and explodes that. Explode keeps only the
 * chosen charge and clears other markers and powerups. It then makes the charge opaque, starts its
 * spin and tags every referenced tile with an Explosion effect for wood or bricks. The explosion
 * and its sound are both scheduled for two seconds later.
 */
using System;
using UnityEngine;

using LeopotamGroup.FX;

using Common;

using Universal.Common;
using Universal.Patterns;

using GamePlay;

namespace TiledObjects
{
	[Serializable]
	public class TNT : DestructiveTiledObject
	{
		#region Methods
		static public Transform PlantTNT(Vector3 position)
		{
			TiledObject plantTarget = position.GetClosest( SingletonBehaviour<Game>.Instance.CurrentLevel.AllTiledObjects );
			// The predicate rejects metal tags, so metal tiles can never take TNT; the result is
			// placed transparent like a marker.
			GameObject explosionPlaceHolder = Plant( plantTarget, null, "TNT", (tag)=>!Tags.IsMetal(tag), true );
			Explode(explosionPlaceHolder.GetComponent<Explosion>());
			return explosionPlaceHolder.transform;
		}

		static public Transform ActivateExplosionPlaceHolder( Vector3 position )
		{
			Transform powerupsPlaceHolders = SingletonBehaviour<Game>.Instance.ActiveUnit.GetController().MatchController.PowerupsPlaceHolders;
			var tnts = powerupsPlaceHolders.GetComponentsInOnlyChildren<TNT>( true );
			TNT tntPlaceHolder = position.GetClosest(tnts);
			// Markers carry no Explosion yet, so one is added before exploding.
			Explode (tntPlaceHolder.gameObject.AddComponent<Explosion>());
			return tntPlaceHolder.transform;
		}

		static public void Explode(Explosion explosionPlaceHolder)
		{
			Transform powerups = SingletonBehaviour<Game>.Instance.ActiveUnit.GetController().MatchController.PowerUps;
			Transform powerupsPlaceHolders = SingletonBehaviour<Game>.Instance.ActiveUnit.GetController().MatchController.PowerupsPlaceHolders;
			
			// The charge is lifted out before clearing, or it would be destroyed with its
			// siblings. The placeholder container is likewise detached while powerups is cleared
			// so it survives, then reattached.
			explosionPlaceHolder.transform.parent = null;
			powerupsPlaceHolders.DestroyChildren();
			powerupsPlaceHolders.parent = null;
			powerups.DestroyChildren();
			powerupsPlaceHolders.parent = powerups;
			explosionPlaceHolder.transform.parent = powerups;
			
			//Set Alfa at maximum
			explosionPlaceHolder.transform.gameObject.SetMaterialAlpha( 1 );
			//Destroy the animation in children
			UnityEngine.Object.Destroy(explosionPlaceHolder.transform.GetComponentInChildren< UnityEngine.Animation >());
			
			//Enable the spinning mesh
			explosionPlaceHolder.transform.GetComponentInChildren< SpinBehaviour >().enabled = true;

			UnityEngine.GameObject go = explosionPlaceHolder.GetComponent<ReferenceList>().Objects[0];
			// Element 0's tag decides the effect for every referenced tile; the others' tags are
			// not checked.
			UnityEngine.GameObject asset = Tags.IsWood(go.tag) ? Factory.LoadAssetAtPath<UnityEngine.GameObject>("ExplosionWood") : Factory.LoadAssetAtPath<UnityEngine.GameObject>("ExplosionBricks");
			foreach (UnityEngine.GameObject tiledObject in explosionPlaceHolder.GetComponent<ReferenceList>().Objects) {
				tiledObject.AddComponent<Explosion>().effect = asset;
			}

			SoundManager.Instance.PlayFX( "Sfx/fuse" ); 
			// The same delay drives both the explosion and the matching sound, so they happen
			// together.
			float timeToExplode = 2;
			explosionPlaceHolder.transform.GetComponent<Explosion>().DelayedExplode(timeToExplode);
			if(Tags.IsWood(go.tag)){
				SoundManager.Instance.DelayedPlayedFx( "Sfx/tnt-wood", timeToExplode );
			} else {
				SoundManager.Instance.DelayedPlayedFx( "Sfx/tnt-stone", timeToExplode ); 
			}
		}
		#endregion
	}
}
