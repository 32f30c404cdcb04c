/*
 * On start, multiplies the attached Unit's TurnMoves by Multiplier, then shows a SuperPill effect
 * and sound. The effect and this component are removed after two seconds.
 */
using System;
using UnityEngine;

using LeopotamGroup.FX;

using TiledObjects.MovingObjects;
using Common;

using Universal.Patterns;

namespace TiledObjects
{
	[Serializable]
	public class SuperPill : MonoBehaviour
	{
		public int Multiplier = 2;
		void Start(){//Multiply number of moves
			GameObject go = Factory.CreateAssetAtPath<GameObject>( "SuperPill" );
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;
			SoundManager.Instance.PlayFX( "Sfx/superpill" ); 
			// Example: 10 moves with Multiplier 2 become 20.
			GetComponent<Unit>().TurnMoves *= Multiplier;
			Destroy(go, 2);
			Destroy(this, 2);
		}
	}
}
