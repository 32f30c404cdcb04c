/*
 * Hides the system cursor and moves this object every frame to the mouse position, converted to
 * world space through Camera1.
 */
using UnityEngine;

namespace BattleScene
{
	public class MouseCursor : MonoBehaviour 
	{
        public Camera Camera1;

		void Start()
		{
			Cursor.visible = false;
		}

		void Update()
		{
            transform.position = Camera1.ScreenToWorldPoint(Input.mousePosition);
		}
	}
}
