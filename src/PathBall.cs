/*
 * A MonoBehaviour whose trigger-enter handler does nothing, so a collider entering it has no
 * effect.
 */
using LevelBuilder;
using TiledObjects.MovingObjects;
using Common;
using UnityEngine;
using Universal.Patterns;

using LeopotamGroup.FX;
using GamePlay;


using Universal.Common;

public class PathBall: MonoBehaviour
{
	void OnTriggerEnter(Collider other)
	{
	}
}
