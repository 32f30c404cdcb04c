/*
 * Fades this object's mesh from opaque to clear over Seconds and then destroys the object. The
 * renderer is looked up on the object and then on its children. If neither has one, it only logs a
 * message and nothing is destroyed.
 */
using UnityEngine;

namespace Common
{
	public class FadeOutToKill : MonoBehaviour
	{
		private Material _material;

		public float Seconds = 4.0f;

		void Start()
		{
			MeshRenderer r = GetComponent<MeshRenderer>();
			if(r == null)
				r = GetComponentInChildren<MeshRenderer>();
			if(r == null)
			{
				UnityEngine.Debug.Log("Unable to find renderer in " + gameObject.name);
				return;	
			}
			
			// The material property gives this renderer its own copy, so other objects that share
			// the material do not fade.
			_material = r.material;

			_material.color = new Color(_material.color.r, _material.color.g, _material.color.b, 1.0f);
            
			Color c = _material.color;
			c.a = 0.0f;

			_material
				.colorTo(Seconds, c);

			DelayedRemove();
		}

		private void DelayedRemove()
		{
			Destroy(gameObject, Seconds);
		}
	}

}
