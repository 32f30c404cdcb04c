/*
 * Schedules this GameObject for destruction Seconds after Start; changing Seconds after Start has
 * no effect.
 */
using UnityEngine;

namespace Common
{
	public class DelayedRemove : MonoBehaviour 
	{
		public float Seconds = 4.0f;
		
		void Start ()
		{
			Remove();
		}
		
		private void Remove()
		{
			Destroy(gameObject, Seconds);
		}
	}
}
