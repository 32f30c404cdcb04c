/*
 * Moves a camera each LateUpdate so it follows the centre of a tracked object's renderer bounds
 * plus a pan offset, kept inside the Min/Max rectangle and smoothed by lerp. Depth comes from a
 * table of the lowest Z in each grid cell. Pan gestures from CenterEvents shift Offset, and
 * ResetOffset restores the default offset after a delay through a coroutine. A "BackToPlayer"
 * button is shown when the tracked object leaves the viewport, and tapping it resets the offset.
 * Start must run after LevelBuilder.Map.Instance exists, because it builds the depth table from
 * that map's grid.
 */
using Player;
using UI.Battle;
using UnityEngine;
using Universal.Core;
using Universal.Patterns;
using GamePlay;
using System.Collections;
using TiledObjects.MovingObjects;
using UnityEngine.SceneManagement;

namespace GamePlay {
	public class CameraFollow : BaseBehaviour
	{
		/// <summary>
		/// Set in OnAwake, so it holds the most recently awakened instance.
		/// </summary>
		public static CameraFollow Current = null;
		
		public float MoveMultiplier = 2.0f;
		public Vector3 Smooth;
		public Vector2 Min;
		public Vector2 Max;
		public Vector3 Offset;
		/// <summary>
		/// Restored by DelayedResetOffset: the camera sits 0.8 units up and 4 units back from the
		/// tracked point.
		/// </summary>
		private Vector3 _originalOffset = new Vector3(0, 0.8f, -4);

		private UIEventTrigger _backToplayerButton;
		
		public Transform trackedObject = null;
		private LevelZInfo _levelZInfo;

		private Camera _3dCamera;

		public bool _lockPanning = false;
	    public bool ViewMode = false;

		/// <summary>
		/// X and y hold the camera's next position; z holds the level depth used as the base for
		/// the camera's Z.
		/// </summary>
		private Vector3 _target;

		protected override void OnAwake()
		{
			Current = this;
			
			this._backToplayerButton = Names.FindComponentOfName<UIEventTrigger>("BackToPlayer", true);

			_3dCamera = GetComponent<Camera>();

			base.OnAwake();
		}

		private void BindDelegates()
		{
			_backToplayerButton.onClick.Add(new EventDelegate(OnBackToPlayerTapped));
			AttachGestureHandlers();
		}

		private void Start()
		{
			BindDelegates();

			// A non-null table also tells OnEnable that Start has already run.
			_levelZInfo = new LevelZInfo(LevelBuilder.Map.Instance.GetComponent<AI.Grid>());

			if (trackedObject != null)
			{
				// Only z is set here, and TrackPlayer fills x and y each frame. The object must
				// stand over a grid cell with a known minimum Z, or Value throws
				// InvalidOperationException.
				_target.z = _levelZInfo[trackedObject.position].Value;
			}
			else
			{
				// Without a tracked object, the target is 4 units along world +Z from the camera.
				_target = transform.position + Vector3.forward*4;
			}
		}

		public void OnUnitMovementStarted(float delay)
		{
			ResetOffset(delay);
		}

		private void HideBackToPlayerButton()
		{
			_backToplayerButton.GetComponent<UISprite>().alpha = 0;
		}
		
		private void ShowBackToPlayerButton()
		{
			_backToplayerButton.GetComponent<UISprite>().alpha = 1;
		}

		public void BackToPlayer()
		{
			OnBackToPlayerTapped();
		}
		private void OnBackToPlayerTapped()
		{
			ResetOffset(0);
		}

		/// <summary>
		/// Each call starts its own coroutine, so several pending resets can each fire in turn.
		/// </summary>
		public void ResetOffset(float afterSeconds = 0)
		{
			StartCoroutine(DelayedResetOffset(afterSeconds));
		}

		private IEnumerator DelayedResetOffset(float seconds)
		{
			yield return new WaitForSeconds(seconds);
			
			Offset = _originalOffset;
			if (trackedObject != null)
			{
				// This depth is overwritten in TrackPlayer whenever the depth table has a value
				// for the camera's cell.
				_target.z = trackedObject.position.z;
			}
		}
		
		private void OnTap()
		{
		}

		public bool LockPanning{
			get{
				return _lockPanning;
			}
			set{
				string currentSceneName = SceneManager.GetActiveScene().name;
				// A lock is kept only offline or in the "Tutorial" scene; in any other case the
				// setter stores false.
				if(Game.PlayMode==Game.Mode.Offline ||currentSceneName == "Tutorial"){
					_lockPanning= value;
				}
				else
				{
					_lockPanning= false;
				}
			}
		}

		private void OnPan(Vector2 delta)
		{
			var trackedUnit = GetTrackedUnit();
			
			// ViewMode always allows panning; otherwise there must be a tracked unit whose
			// controller isn't Busy, and panning must not be locked.
			bool shouldPan = ViewMode || (trackedUnit != null && !trackedUnit.GetController().Busy && !LockPanning);
			
			if (shouldPan)
			{
				// Only the dominant axis moves. For example, a delta of (30, -10) is horizontal,
				// so Offset.x changes by -0.3.
				var horizontalPan = Mathf.Abs(delta.x) > Mathf.Abs(delta.y);

				if (horizontalPan)
				{
					Offset.x += delta.x * -0.01f;
				}
				else
				{
					Offset.y += delta.y * -0.01f;
				}
			}
		}

		private Unit GetTrackedUnit()
		{
			// In online play the current turn unit is used, even when trackedObject is set.
			if (SingletonBehaviour<Game>.IsInstanceCreated() && Game.PlayMode!=Game.Mode.Offline)
			{
				return Match.Instance.CurrentTurnUnit;
			}

			if (trackedObject != null)
			{
				return trackedObject.GetComponent<Unit>();
			}

			return null;
		}

		private void AttachGestureHandlers()
		{
			CenterEvents.Current.OnPan += OnPan;
			CenterEvents.Current.OnTap += OnTap;
		}

		private void DetachGestureHandlers()
		{
			CenterEvents.Current.OnPan -= OnPan;
			CenterEvents.Current.OnTap -= OnTap;
		}

		private void OnEnable()
		{
			// Start attaches them the first time; here they come back after OnDisable
			if (_levelZInfo != null)
				AttachGestureHandlers();
		}

		private void OnDisable()
		{
			DetachGestureHandlers();
		}

		private void OnDestroy()
		{
			DetachGestureHandlers();
		}

		private void LateUpdate()
		{
			if (trackedObject != null)
			{
				// The button's visibility is updated only while something is tracked.
				TrackPlayer();
				if (IsTargetVisible())
				{
					HideBackToPlayerButton();
				}
				else
				{
					ShowBackToPlayerButton();
				}
			}
		}

		private bool IsTargetVisible()
		{
			// Both the object's origin and a point 1.8 units above it must be on screen.
			return IsPointVisible(_3dCamera, trackedObject.transform.position) &&
			       IsPointVisible(_3dCamera, trackedObject.transform.position + Vector3.up*1.8f);
		}

		public static bool IsPointVisible(Camera camera, Vector3 point)
		{
			// Viewport x and y run from 0 to 1 across the screen, and only these two are tested.
			Vector3 screenPoint = camera.WorldToViewportPoint(point);
			if (screenPoint.x < 0 || screenPoint.x > 1)
				return false;

			if (screenPoint.y < 0 || screenPoint.y > 1)
				return false;
			
			return true;
		}

		private void TrackPlayer()
		{
			if (trackedObject == null)
			{
				return;
			}
			
			// Uses the object's own Renderer, or else the first one in its children. The centre of
			// its bounds serves as the point to follow.
			var skinedMeshRenderer = trackedObject.GetComponent<Renderer>();
			if (!skinedMeshRenderer)
			{
				skinedMeshRenderer = trackedObject.GetComponentInChildren<Renderer>();
			}
			var bounds = skinedMeshRenderer.bounds;
			var headPosition = bounds.center;

			// Camera Position
			_target.x = Mathf.Clamp(headPosition.x + Offset.x, Min.x, Max.x);
			_target.y = Mathf.Clamp(headPosition.y + Offset.y, Min.y, Max.y);

			Offset.x = _target.x - headPosition.x;
			Offset.y = _target.y - headPosition.y;

			// The lerp factor is Smooth × deltaTime × MoveMultiplier. With Smooth 5, dt 0.02 and
			// multiplier 2, that is 0.2, so the camera covers 20% of the gap per frame.
			_target.x = Mathf.Lerp(CachedTransform.position.x, _target.x, Smooth.x * Time.deltaTime*MoveMultiplier);
			_target.y = Mathf.Lerp(CachedTransform.position.y, _target.y, Smooth.y * Time.deltaTime*MoveMultiplier);

			float cameraZ = _target.z;
			// Indexing with the Vector3 drops z, so the camera's own x and y choose the grid cell.
			float? levelZ = _levelZInfo[_target];
			if (levelZ != null)
			{
				cameraZ = levelZ.Value;
				_target.z = levelZ.Value;
			}
			float targetDepth = cameraZ + Offset.z;
			// When the camera is within a Manhattan distance of 3.5 of the object in x and y,
			// depth is set relative to the object instead: 4 units back in Tutorial and 3
			// elsewhere.
			if(Mathf.Abs(CachedTransform.position.x-trackedObject.position.x)+
				Mathf.Abs(CachedTransform.position.y-trackedObject.position.y)<=3.5f){
				
				string currentSceneName = SceneManager.GetActiveScene().name;
				if(currentSceneName=="Tutorial"){
				targetDepth = trackedObject.position.z-4;
				}else
				{
				targetDepth = trackedObject.position.z-3;	
				}
			}
			// Depth is eased with Smooth.z and deltaTime only; MoveMultiplier does not apply here.
			float targetZ = Mathf.Lerp(CachedTransform.position.z, targetDepth, Smooth.z * Time.deltaTime);

			var cameraPosition = new Vector3(_target.x, _target.y, targetZ);
			CachedTransform.position = cameraPosition;
		}

		private void OnDrawGizmos()
		{
			var tempColor = Gizmos.color;

			Gizmos.color = Color.green;

			// Draws the Min/Max clamp rectangle at z 0 in the editor, then restores the previous
			// gizmo colour.
			Vector3 centre = new Vector3(Min.x + ((Max.x - Min.x) * 0.5f), Min.y + ((Max.y - Min.y) * 0.5f), 0.0f);
			Vector3 size = new Vector3(Max.x - Min.x, Max.y - Min.y, 1.0f);

			Gizmos.DrawWireCube(centre, size);
			Gizmos.color = tempColor;
		}

		/// <summary>
		/// A lookup of the grid's minimum Z for each integer cell, built once from AI.Grid.
		/// </summary>
		private class LevelZInfo
		{
			private float[,] ZInfo;

			public LevelZInfo(AI.Grid aiGrid)
			{
				CalculateZInfo(aiGrid);
			}

			private void CalculateZInfo(AI.Grid aiGrid)
			{
				var xy = new Vector2();
				// GRID_SIZE is read as floats and cast to int for the array dimensions.
				ZInfo = new float[(int)AI.Grid.GRID_SIZE.x, (int)AI.Grid.GRID_SIZE.y];
				
				for (int x = 0; x < AI.Grid.GRID_SIZE.x; x++)
				{
					for (int y = 0; y < AI.Grid.GRID_SIZE.y; y++)
					{
						xy.x = x;
						xy.y = y;
						ZInfo[x, y] = aiGrid.GetMinimumZ(xy);
					}
				}
			}

			public float? this[Vector2 xy]
			{
				get
				{
					// Coordinates are truncated toward zero to pick a cell. Positions outside the
					// grid give null.
					if (xy.x.WithinRange(0, AI.Grid.GRID_SIZE.x) && xy.y.WithinRange(0, AI.Grid.GRID_SIZE.y))
					{
						float z = ZInfo[(int) xy.x, (int) xy.y];
						// float.MaxValue marks a cell with no depth, and it is returned as null.
						if (z == float.MaxValue) 
							return null;

						return z;
					}
					else
					{
						return null;
					}
				}
			}

			public float? this[Vector3 xyz]
			{
				get
				{
					// The cast keeps x and y and drops z.
					var xy = (Vector2)xyz;
					return this[xy];
				}
			}
		}
	}
}
