/*
 * Spawns trampoline assets, marks where one could go beside a unit, and squashes a placed
 * trampoline on Ping. HighlightPossibles rebuilds its markers under the given parent on each call.
 * Awake records the resting scale that every Bounce starts from and returns to.
 */
using System.Collections;
using UnityEngine;
using AI;
using Common;
using TiledObjects.MovingObjects;
using Universal.Common;
using Universal.Math;

namespace TiledObjects
{
	public class Trampoline : MonoBehaviour
	{
		public float PingSeconds = 0.3f;
		private Vector3 _scale;

		public static Trampoline InstantiateAt(Vector3 position)
		{
			Trampoline trampoline = Factory.CreateAssetAtPath<Trampoline>("Trampoline");
			trampoline.transform.position = position;
			return trampoline;
		}

		//Places a "TrampolinePlaceHolder" on each free platform beside the unit
		public static void HighlightPossibles(Transform unit, Transform placeHolders)
		{
			// Old markers go first, but Unity destroys them at the end of the frame, so until then
			// they sit alongside the new ones.
			placeHolders.DestroyChildren();
			Node from = unit.GetComponent<Unit>().GetController().EntityNode;
			if (from == null)
				return;
			AI.Grid grid = LevelBuilder.Map.Instance.GetComponent<AI.Grid>();
			Level level = GamePlay.Game.Instance.CurrentLevel;
			// dx is -1 and then 1, so only the left and right neighbours along x are tried.
			for (int dx = -1; dx <= 1; dx += 2)
			{
				Node side = grid.GetNeighborNode(from, new Vector3i(dx, 0, 0));
				if (side == null || !side.HasPlatform() || level.Blocks.Contains3D(side.Position) != null || level.Props.Contains3D(side.Position) != null)
					continue;
				GameObject go = Factory.CreateAssetAtPath<GameObject>("TrampolinePlaceHolder");
				go.transform.position = side.Position - Vector3.up * 0.5f;
				go.transform.parent = placeHolders;
				go.SetMaterialAlpha(0.5f);
			}
		}

		private void Awake()
		{
			_scale = transform.localScale;
		}

		public void Ping()
		{
			StartCoroutine(Bounce());
		}

		private IEnumerator Bounce()
		{
			Vector3 scale = _scale;
			for (float t = 0f; t < PingSeconds; t += Time.deltaTime)
			{
				// Only y is squashed: the factor is 1 at t = 0, dips to 0.6 at half of PingSeconds
				// and climbs back toward 1; with PingSeconds at 0 the loop is skipped.
				transform.localScale = new Vector3(scale.x, scale.y * (1f - 0.4f * Mathf.Sin(Mathf.PI * t / PingSeconds)), scale.z);
				yield return null;
			}
			// The loop stops before t reaches PingSeconds, so this puts the exact resting scale
			// back.
			transform.localScale = scale;
		}
	}
}
