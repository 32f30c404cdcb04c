/*
 * Schedules the object, and every non-null object in its ReferenceList, to be destroyed after the
 * given number of seconds.
 */
using UnityEngine;

namespace Effects
{
	public class FinishEffectToKill : MonoBehaviour
	{
		public void FinishToKill(float seconds)
		{
			ReferenceList references = GetComponent<ReferenceList>();
			// Without a ReferenceList, only the object itself is destroyed.
			if (references != null)
			{
				foreach (GameObject go in references.Objects)
				{
					if (go != null)
						Destroy(go, seconds);
				}
			}
			Destroy(gameObject, seconds);
		}
	}
}
