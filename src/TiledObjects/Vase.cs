/*
 * A vase that gives moves once. GetInside marks the vase used on its first call. If a Coin child
 * exists, it destroys the coin, returns 60 and plays a coin fountain; otherwise, and on every
 * later call, it returns 0. SetVasesFade sets the alpha of the first BigVase or SmallVase material
 * found, and Awake resets it to fully opaque.
 */
using System;
using System.Collections;
using UnityEngine;
using LeopotamGroup.FX;
using Universal.Common;

using Universal.Patterns;

using Common;

namespace TiledObjects
{
	[Serializable]
	public class Vase : TiledObject
	{
		#region Properties
		public bool IsUsed{
			get{
				return _used;
			}
		}
		#endregion

		#region Fields
		private bool _used;
		#endregion

		#region Methods
		void Awake(){
			SetVasesFade(1);
		}

		/// <summary>
		/// Used is set even when no coin is found, so a coinless vase yields 0 and can't be
		/// retried.
		/// </summary>
		public int GetInside() {
			int moves = 0;
			if (!_used) {
				_used = true;
				var coin = transform.SeekChild("Coin");
				if (coin != null) {
					Destroy (coin.gameObject);
					StartCoroutine (ShowCoinVolcano ());
					moves = 60;
				}
				return moves;
			} else {
				return moves;
			}
		}
		
		/// <summary>
		/// The timeline runs 3 s wait, spawn the fountain 0.2 below the vase, 2 s, play the sound
		/// and stop looping, 2 s, destroy: about 7 s in all.
		/// </summary>
		private IEnumerator ShowCoinVolcano(){
			yield return new WaitForSeconds(3);
			Transform coinVolcano = Factory.CreateAssetAtPath( "CoinVolcano", transform ).transform;
			coinVolcano.transform.localPosition = new Vector3(0, -0.2f, 0);
			yield return new WaitForSeconds(2);
			SoundManager.Instance.PlayFX( "Sfx/coins-fountain" );
			coinVolcano.GetComponent<ParticleSystem>().loop = false;
			yield return new WaitForSeconds(2);
			Destroy (coinVolcano.gameObject);
		}

		static public void SetVasesFade(float value){
			GameObject go = GameObject.Find("BigVase");
			if (go == null) {
				go = GameObject.Find("SmallVase");
			}
			if (go == null) {
				UnityEngine.Debug.LogWarning ("No vase in level.");
				return;
			}
			// sharedMaterial changes the asset used by every renderer sharing it, so one call
			// fades all vases using this material.
			Material material = go.GetComponentInChildren<MeshRenderer>().sharedMaterial;
			material.color = new Color( material.color.r, material.color.g, material.color.b, value );
		}
		#endregion
	}
}
