/*
 * Destroys its object and spawns effect at its position, if one is set. DelayedExplode first waits
 * the given seconds. It then sets off each live object in its ReferenceList, through Explosion or
 * an "Explode" message, and finally itself.
 */
using System.Collections;
using UnityEngine;

namespace Common
{
	public class Explosion : MonoBehaviour
	{
		public GameObject effect;

		public void DelayedExplode(float seconds)
		{
			StartCoroutine(ExplodeAfter(seconds));
		}

		private IEnumerator ExplodeAfter(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			ReferenceList references = GetComponent<ReferenceList>();
			if (references != null)
			{
				foreach (GameObject go in references.Objects)
				{
					// References already destroyed are skipped.
					if (go == null)
						continue;
					Explosion explosion = go.GetComponent<Explosion>();
					if (explosion != null)
						explosion.Explode();
					else
						go.SendMessage("Explode", SendMessageOptions.DontRequireReceiver);
				}
			}
			Explode();
		}

		public void Explode()
		{
			if (effect != null)
				Instantiate(effect, transform.position, Quaternion.identity);
			Destroy(gameObject);
		}
	}
}
