/*
 * Turns NGUI click and drag messages on this object's collider into OnTap and OnPan events;
 * Current holds the most recently awakened instance.
 */
using System;
using UnityEngine;

namespace UI.Battle
{
	public class CenterEvents : MonoBehaviour 
	{
		public static CenterEvents Current = null;
		
		public event Action<Vector2> OnPan;
		public event Action OnTap;
		
		private void OnClick()
		{
			if(OnTap != null)
			{
				OnTap();
			}
		}
		// Called when a drag happens on the attached collider.
		private void OnDrag(Vector2 v)
		{
			if(OnPan != null)
			{
				OnPan(v);
			}
			
		}
		
		private void Awake()
		{
			Current = this;
		}
		
		private void OnDestroy()
		{
			// Replacing the events with empty handlers drops every subscriber.
			OnPan = (a)=>{};
			OnTap = ()=>{};
		}
	}
}
