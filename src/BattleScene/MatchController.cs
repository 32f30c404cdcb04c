/*
 * Sets up a battle scene and then manages the coins hidden in vases. Start builds a Powerups
 * container with a PowerupsPlaceHolders child, finds the UI controller and camera, and then takes
 * one of two paths. For an online match it waits up to 15 seconds for the match to report Ready.
 * Otherwise it creates an offline local unit and places coins on the vases. Every coin it creates
 * goes into _treasures, which the nearest-treasure search reads. FollowNearestTreasure starts a
 * coroutine that keeps the UI torch arrow on that coin until UnFollowTreasure stops every
 * coroutine on this component.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GamePlay;
using Common;
using Universal.Common;
using Universal.Patterns;
using TiledObjects;
using TiledObjects.MovingObjects;
using LeopotamGroup.FX;
using LevelBuilder;

namespace BattleScene
{
	public class MatchController : MonoBehaviour
	{
		/// <summary>
		/// Number of one-second waits Start allows for the online match to become Ready before it
		/// ends the match.
		/// </summary>
		private const int MATCHING_TIMEOUT = 15;
		/// <summary>
		/// Upper limit on the coins DistributeTreasures places in one call.
		/// </summary>
		private const int MAXIMUM_TREASURES_COUNT = 2;

		/// <summary>
		/// Every coin made by CreateTreasure; DetectNearestTreasureToCamera skips entries that
		/// compare equal to null.
		/// </summary>
		private List<Transform> _treasures = new List<Transform>();

		public List<Material> AvailableMaterials;
		public List<Material> LaylaMaterials;
		public List<Material> BrutalMaterials;

		public int DesiredUnitIndex = 0;

		Transform _nearestTreasure = null;

		[HideInInspector]
		public Transform PowerUps;
		
		[HideInInspector]
		public Transform PowerupsPlaceHolders;

		[HideInInspector]
		public MatchUIController UIController;

		[HideInInspector]
		public CameraFollow LevelCamera;

		/// <summary>
		/// Set only after a vase list was found, so a null search result lets a later call try
		/// again.
		/// </summary>
		bool _treasuresDistributed;

		/// <summary>
		/// Runs as a coroutine, so the online wait spreads over several frames without blocking.
		/// </summary>
		IEnumerator Start ()
		{
			SoundManager.Instance.PlayMusic ("Music/music-battle", true);
			GameObject powerUpsGo = new GameObject ("Powerups");
			PowerUps = powerUpsGo.transform;
			PowerUps.parent = transform;
			PowerUps.Reset ();
			PowerUps.ResetScale ();
			
			GameObject powerUpsPlaceHoldersGo = new GameObject ("PowerupsPlaceHolders");
			PowerupsPlaceHolders = powerUpsPlaceHoldersGo.transform;
			// The placeholders sit under PowerUps, which is why ClearPowerUp has to detach them
			// before it clears PowerUps.
			PowerupsPlaceHolders.parent = PowerUps;
			PowerupsPlaceHolders.Reset ();
			PowerupsPlaceHolders.ResetScale ();
			UIController = Names.FindComponentOfName<MatchUIController> ("MatchUIController");
			LevelCamera = FindObjectOfType<CameraFollow> ();
			if (Match.IsInstanceCreated() && Match.Instance.IsNextMatchAvailable) {
				int secondsRemaining = MATCHING_TIMEOUT;
				while (secondsRemaining > 0) {
					if (Match.Instance.Ready) {
						UIController.MatchReady ();
						UIController.SetSkipButtonVisible (Match.Instance.LocalPlayerTurn);
						yield break;
					}
					// One wait per loop makes the limit about 15 seconds; the yield break above
					// leaves early once Ready is true.
					yield return Globals.Instance.OneSecWaiter;
					secondsRemaining--;
				}
				if (secondsRemaining == 0) {
					// Reached after all the waits ran out without Ready; the match ends with the
					// WIN status.
					Match.Instance.EndMatch ( Match.MatchStatusEnum.WIN, null, 3f );
				}
			} else {
				Game.PlayMode = Game.Mode.Offline;
				if (PlayerProfile.Current == null) {
					PlayerProfile.CreateOfflineMatchInstance ();
				}
				// Limits the choice to three units, for example 4 % 3 = 1.
				PlayerProfile.Current.ActiveUnit = DesiredUnitIndex % 3;
				GameObject spawnPoint = Map.Instance.GetSpawnPointForLocalPlayer (Match.INITIATOR_SIDE);
				Unit lp = Unit.InstantiateOfflineUnit (spawnPoint.transform, "LocalPlayer", -1, PlayerProfile.Current.ActiveUnit);
				UnityEngine.Random.InitState( (int)DateTime.Now.Ticks );
				// Random.Range with int arguments excludes the maximum, so ColorID is always a
				// valid index into AvailableMaterials.
				lp.ColorID = UnityEngine.Random.Range (0, AvailableMaterials.Count);
				LevelCamera.trackedObject = lp.transform;
				Game.Instance.ActiveUnit = lp;
				yield return Globals.Instance.FixedUpdateWaiter;
				lp.GetController ().OnMovementStarted += LevelCamera.OnUnitMovementStarted;
				DistributeTreasures ();
			}
		}

		void OnDisable ()
		{
		}

		/// <summary>
		/// Removes every placeholder and sets the first Slime found under PowerUps back to full
		/// opacity.
		/// </summary>
		public void ClearPowerUpPlaceHolders ()
		{
			if (PowerupsPlaceHolders != null) {
				NGUITools.DestroyChildren(PowerupsPlaceHolders);
			}
			if (PowerUps != null) {
				Slime slime = PowerUps.GetComponentInChildren<Slime>();
				if (slime != null) {
					// SetMaterialAlpha writes to the shared material, so every renderer that uses
					// it turns opaque as well.
					slime.gameObject.SetMaterialAlpha(1f);
				}
			}
		}

		public void ClearPowerUp ()
		{
			// Detaching first keeps DestroyChildren from deleting the placeholder container along
			// with the power-ups; it is reattached afterwards.
			PowerupsPlaceHolders.transform.parent = null;
			NGUITools.DestroyChildren(PowerUps);
			PowerupsPlaceHolders.transform.parent = PowerUps.transform;
		}

		/// <summary>
		/// Gives each vase a 50% chance of a coin, capped at two coins. A vase that is the only one
		/// always gets a coin. For example, with 5 vases and random values 0.7, 0.2, 0.9, 0.8, the
		/// first and third vases get coins and the fourth is refused by the cap.
		/// </summary>
		public void DistributeTreasures ()
		{
			if (!_treasuresDistributed) {
				UnityEngine.Random.InitState( (int)DateTime.Now.Ticks );
				int treasuresCreated = 0;
				Layer propsLayer = Game.Instance.CurrentLevel.Props;
				// look for Vase component in children of propsLayer
				List<Vase> vases = propsLayer.transform.GetChild (0).SeekChildrenIf<Vase> ( t=> Names.Props.IsVase( t.name) );
				if (vases != null) {
					foreach (Vase vase in vases) {
						bool create = UnityEngine.Random.value > 0.5f || vases.Count == 1;
						if (treasuresCreated < MAXIMUM_TREASURES_COUNT && create) {
							CreateTreasure (vase);

							// invoke remote player to create treasure
							if (Game.PlayMode == Game.Mode.Online)
								Match.Instance.LocalPlayer.GetController ().InvokeRemoteToCreateTreasure (vase.transform.position);

							treasuresCreated++;
						}
					}

					_treasuresDistributed = true;
				}
			}
		}

		/// <summary>
		/// The coin is parented to the first child of the target. The quaternion (0.7, 0, 0, 0.7)
		/// is roughly a 90 degree turn about X.
		/// </summary>
		public void CreateTreasure (TiledObject to)
		{
			// attach coins on the surface of the target game object (e.g. big vase, small vase or pumpkin)
			Transform t = to.transform.GetChild (0);
			Transform coin = Factory.CreateAssetAtPath ("Coin", t).transform;
			// A target named "BigVase" gets a larger coin placed higher up; every other name gets
			// the smaller setup.
			if (to.name == "BigVase") {
				coin.transform.localPosition = new Vector3 (0, 0, 0.3f);
				coin.transform.localRotation = new Quaternion (0.7f, 0, 0, 0.7f);
				coin.transform.localScale = new Vector3 (0.8f, 0.8f, 0.8f);
			} else {
				coin.transform.localPosition = new Vector3 (0, 0, 0.1f);        // float some above the vase
				coin.transform.localRotation = new Quaternion (0.7f, 0, 0, 0.7f);
				coin.transform.localScale = new Vector3 (0.5f, 0.5f, 0.5f);
			}
			_treasures.Add (coin);
		}

		/// <summary>
		/// Despite the name, it measures from playerTransform. Vector2.Distance drops z, so only x
		/// and y decide the result.
		/// </summary>
		public Transform DetectNearestTreasureToCamera (Transform playerTransform)
		{
			float minDistance = float.MaxValue;
			Transform nearest = null;
			_treasures.ForEach(delegate (Transform t) {
				if (t != null) {
					float dist = Vector2.Distance (t.position, playerTransform.position);
					if (dist < minDistance) {
						minDistance = dist;
						nearest = t;
					}
				}
			});
			return nearest;
		}

		public Transform FollowNearestTreasure (Transform player)
		{
			_nearestTreasure = DetectNearestTreasureToCamera (player);
			if (_nearestTreasure != null) {
				// Each call starts another UpdateTorchArrow loop; nothing but UnFollowTreasure
				// stops these loops.
				StartCoroutine (UpdateTorchArrow ());
			} else {
				_nearestTreasure = null;
			}
			return _nearestTreasure;
		}

		public void UnFollowTreasure ()
		{
			// StopAllCoroutines also stops Start if it is still waiting for the match.
			StopAllCoroutines ();
			UIController.TorchArrowUnFollow ();
		}

		/// <summary>
		/// Runs until stopped and updates the arrow every 0.01 seconds, which in practice means
		/// once per frame.
		/// </summary>
		IEnumerator UpdateTorchArrow ()
		{
			while (true)
			{
				UIController.TorchArrowFollow (_nearestTreasure, LevelCamera.transform);
				yield return new WaitForSeconds (.01f);
			}
		}

		/// <summary>
		/// Looks only at direct children of PowerUps, including the placeholder container. Unity's
		/// Vector3 == treats positions within about 1e-5 as equal.
		/// </summary>
		public Transform GetPowerupAt(Vector3 pos)
		{
			for (int i = 0; i < PowerUps.childCount; i++)
			{
				Transform c = PowerUps.GetChild(i);
				if (c.position == pos)
					return c;
			}
			return null;
		}
	}
}
