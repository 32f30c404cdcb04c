/*
 * Finds the child IapsGrid on Awake and shows it on Start, which populates it with copies of
 * IapVisualItemPrefab.
 */
using Universal.Common;
using UnityEngine;

namespace UI.Shop
{
	public class IapsViewer : MonoBehaviour
	{
		public PowerupVisualItem IapVisualItemPrefab;
		
		IapsGrid _grid;

		void Awake()
		{
			_grid = transform.SeekComponentInAllChildren<IapsGrid>();
		}
		
		void Start()
		{
			_grid.Visible = true;
		}
	}
}
