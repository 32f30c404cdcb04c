/*
 * Marker component with no behaviour; Unity adds a TiledObject to the same object wherever this
 * component is attached.
 */
using UnityEngine;
using TiledObjects;

namespace BattleScene
{
	[RequireComponent(typeof(TiledObject))]
	public class SpawnPoint : MonoBehaviour {}
}
