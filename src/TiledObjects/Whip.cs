/*
 * Creates the whip under an owner and animates it unrolling, then destroys it. Also finds whether
 * a whip can be thrown from a grid node: the first node in _reach order that has a platform, no
 * stair, and no block, prop or fence in it.
 */
using System.Collections;
using UnityEngine;
using AI;
using Common;
using GamePlay;
using LevelBuilder;
using Universal.Math;

namespace TiledObjects
{
	public class Whip : MonoBehaviour
	{
		//Platforms the whip reaches: two or three floors up, one or two depth slices behind
		private static readonly Vector3i[] _reach = { new Vector3i(0, 2, 1), new Vector3i(0, 2, 2), new Vector3i(0, 3, 1), new Vector3i(0, 3, 2) };

		public float ThrowSeconds = 0.5f;

		/// <summary>
		/// The sign of the x scale: 1 unrolls one way and -1 mirrors it.
		/// </summary>
		private int _direction = 1;

		public static Whip InstantiateFor(Transform owner, int direction)
		{
			Whip whip = Factory.CreateAssetAtPath<Whip>("Whip");
			whip.transform.parent = owner;
			whip.transform.localPosition = Vector3.zero;
			whip._direction = direction;
			return whip;
		}

		public void Throw()
		{
			StartCoroutine(Unroll());
		}

		private IEnumerator Unroll()
		{
			for (float t = 0f; t < ThrowSeconds; t += Time.deltaTime)
			{
				// For example, with ThrowSeconds 0.5, direction -1 and t = 0.25, the x scale is
				// -0.5. The loop stops before t reaches ThrowSeconds, so the last frame is just
				// short of full length.
				transform.localScale = new Vector3(_direction * t / ThrowSeconds, 1f, 1f);
				yield return null;
			}
			Destroy(gameObject);
		}

		public static Node CanBeThrownFrom(Vector3 position, Node from)
		{
			AI.Grid grid = Map.Instance.GetComponent<AI.Grid>();
			// Without a starting node, one is looked up from the world position. Both a missing
			// start and one without a platform give null.
			if (from == null)
				from = grid.GetNodeAtWorldPosition(position);
			if (from == null || !from.HasPlatform())
				return null;
			Level level = Game.Instance.CurrentLevel;
			foreach (Vector3i step in _reach)
			{
				Node node = grid.GetNeighborNode(from, step);
				if (node != null && node.HasPlatform() && !node.HasStair() && !IsTaken(level.Blocks, node) && !IsTaken(level.Props, node) && !IsTaken(level.Fences, node))
					return node;
			}
			return null;
		}

		private static bool IsTaken(Layer layer, Node node)
		{
			// A missing layer counts as free.
			return layer != null && layer.Contains3D(node.Position) != null;
		}
	}
}
