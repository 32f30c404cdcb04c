/*
 * Sets fire to the tiles recorded on a placed object. Flame reads the object's ReferenceList and
 * loads a single fire prefab chosen by the first referenced object's tag. It then spawns an effect
 * for each referenced object whose tag has a placement, gives each effect the same reference list
 * and a FinishEffectToKill set to 2, and destroys the placed object.
 */
using System;

using LeopotamGroup.FX; 

using Common;
using Effects;
using Universal.Common;

using Universal.Patterns;

namespace TiledObjects
{
	[Serializable]
	public class Fire : DestructiveTiledObject
	{
		#region Methods
		/// <summary>
		/// Platforms, blocks and stairs are matched by exact tag; stairs with a negative x scale
		/// use the mirrored prefab. Any wooden ladder tag loads the ladder prefab, and every other
		/// tag returns null.
		/// </summary>
		static private UnityEngine.GameObject LoadFirePrefab(UnityEngine.GameObject go)
		{
			UnityEngine.GameObject fireEffectPrefab = null;
			string tag = go.tag;
			switch(tag){
			case "platform_wood_2m_1m":
				fireEffectPrefab = Factory.LoadAssetAtPath<UnityEngine.GameObject>("FirePlatforms");
				break;
			case "block_wood":
				fireEffectPrefab = Factory.LoadAssetAtPath<UnityEngine.GameObject>("FireBox");
				break;
			case "stairs1m_wood":
				fireEffectPrefab = Factory.LoadAssetAtPath<UnityEngine.GameObject>(go.transform.localScale.x>0?"FireStairs1m":"FireStairs1mMirror");
				break;
			case "stairs2m_wood":
				fireEffectPrefab = Factory.LoadAssetAtPath<UnityEngine.GameObject>(go.transform.localScale.x>0?"FireStairs2m":"FireStairs2mMirror");
				break;
			}
			if (Tags.IsLadder (tag) && Tags.IsWood(tag)) {
				fireEffectPrefab = Factory.LoadAssetAtPath<UnityEngine.GameObject>("FireLadders");
			}
			return fireEffectPrefab;
		}

		/// <summary>
		/// Platforms spawn the effect half a unit below, blocks half a unit above, and wooden
		/// ladders one unit back along world -forward. Stairs parent the effect and reset it to
		/// their local origin. Unmatched tags return null, but the fire sound still plays.
		/// </summary>
		static private UnityEngine.GameObject InstantiateFireEffect(UnityEngine.GameObject fireEffectPrefab, UnityEngine.GameObject target)
		{
			UnityEngine.GameObject go = null;
			
			switch( target.tag ){
			case "platform_wood_2m_1m":
				go = UnityEngine.Object.Instantiate(fireEffectPrefab, target.transform.position - UnityEngine.Vector3.up*0.5f, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
				break;
			case "stairs1m_wood":
			case "stairs2m_wood":
				go = UnityEngine.Object.Instantiate(fireEffectPrefab) as UnityEngine.GameObject;
				go.transform.parent = target.transform;
				go.transform.Reset(true, true);
				go.transform.ResetScale();
				break;
			case "block_wood":
				go = UnityEngine.Object.Instantiate(fireEffectPrefab, target.transform.position + UnityEngine.Vector3.up*0.5f, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
				break;
			}
			
			if (Tags.IsLadder (target.tag) && Tags.IsWood(target.tag)) {
				go = UnityEngine.Object.Instantiate(fireEffectPrefab, target.transform.position - UnityEngine.Vector3.forward, UnityEngine.Quaternion.identity) as UnityEngine.GameObject;
			}

			SoundManager.Instance.PlayFX( "Sfx/fire", true );
			return go;
		}

		static public void Flame(UnityEngine.GameObject go)
		{
			ReferenceList references = go.GetComponent<ReferenceList>();
			// The prefab comes from element 0 only. A platform's referenced props therefore get no
			// effect unless their own tag matches a placement case, because the null result is
			// skipped below.
			UnityEngine.GameObject fireEffectPrefab = LoadFirePrefab (references.Objects [0]);
			UnityEngine.GameObject fireEffect = null;
			foreach (UnityEngine.GameObject obj in references.Objects) {
				fireEffect = InstantiateFireEffect (fireEffectPrefab, obj);
				if (fireEffect != null) {
					ReferenceList rl = fireEffect.AddComponent<ReferenceList>();
					// The list object itself is assigned, not copied, so every effect shares the
					// placed object's list.
					rl.Objects = references.Objects;
					FinishEffectToKill effect = fireEffect.AddComponent<FinishEffectToKill>();
					effect.FinishToKill(2);
				}
			}

			// The placed marker is removed once all effects have been spawned.
			UnityEngine.Object.Destroy(go);
		}
		#endregion
	}
}
