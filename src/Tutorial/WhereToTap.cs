/*
 * Tutorial phase that guides the player through a stack of target places, one at a time. It shows
 * the hand over the top target. A tap there makes the active unit pull a lever, pick up a torch,
 * search a vase or walk to the tile. Each attempt, signalled by a unit state change or the
 * moves-made event, pops the next target until the stack counted in Apply runs out; then IsDone
 * returns true. TapPlaces must be filled before Apply, and Finish unhooks the events.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Universal.Common;
using TiledObjects.MovingObjects;
using GamePlay;
using Universal.Patterns;

namespace Tutorial
{
	public class WhereToTap : IPhase
	{
		private TutorialController _controller;
		
		private EventDelegate _tapDelegate;
		
		private Transform _tapPlace;
		
		private bool _done;
		
		private int _numberOfTries;

		/// <summary>
		/// Blocks repeat taps while an accepted action runs; SetupTap and a failed path clear it.
		/// </summary>
		private bool _tapLocked = false;
			
		public Stack<Transform> TapPlaces = new Stack<Transform>();
	
		
		public void Apply(TutorialController controller)
		{
			_tapLocked = false;
			_controller = controller;
			_done = false;
			
			Game.Instance.ActiveUnit.transform.EnableCollider(true);
			CameraFollow.Current.LockPanning = true;

			// Moves are reset and pathfinding unlocked so that the tapped target can move the
			// unit.
			Game.Instance.ActiveUnit.MadeMoves = 0;
			Game.Instance.ActiveUnit.GetController().LockPathFinding = false;

			RegisterEvents();

			// Counted before the first pop, so three places allow three attempts. Pop on an empty
			// stack throws InvalidOperationException.
			_numberOfTries = TapPlaces.Count;
			_tapPlace = TapPlaces.Pop();
			
			SetupTap(_tapPlace);
		}
		
		private void RegisterEvents()
		{
			_controller.Hand.GetComponent<UIButton>().onClick.Clear();
			_controller.Hand.GetComponent<UIButton>().onClick.Add(new EventDelegate(OnTap));
			Game.Instance.ActiveUnit.Fsm.OnStateChanged += OnStateChanged;
			Game.Instance.ActiveUnit.GetController().OnMovesMadeAction += OnAttemptMade;
		}
		
		private void UnRegisterEvents()
		{
			_controller.Hand.GetComponent<UIButton>().onClick.Clear();
			Game.Instance.ActiveUnit.Fsm.OnStateChanged -= OnStateChanged; 
			Game.Instance.ActiveUnit.GetController().OnMovesMadeAction -= OnAttemptMade;
		}

		private void OnStateChanged(MovingObject.States previous, MovingObject.States current)
		{
			// An attempt ends on torch pickup, lever pull, win, or a return to Idle from
			// SearchVase.
			if (current == MovingObject.States.PickUpTorch || 
				current == MovingObject.States.PullLever || 
				current == MovingObject.States.Win ||
				(previous == MovingObject.States.SearchVase && current == MovingObject.States.Idle))
			{
				OnAttemptMade();
			}
		}

		private void SetupTap(Transform tapPlace)
		{
			// The camera moves 35% of the way toward the target; a target 10 units to the right
			// gives an offset of 3.5.
			CameraFollow.Current.Offset.x = (tapPlace.transform.position.x - Game.Instance.ActiveUnit.transform.position.x) * 0.35f;
			
			_controller.SetHandVisible(true, tapPlace);
			_controller.Hand.EnableCollider(true);
			_tapLocked = false;
		}
		
		
		private void OnAttemptMade()
		{
			_numberOfTries--;
			
			
			Game.Instance.ActiveUnit.ResetMoves();
			if (_numberOfTries > 0)
			{
				_tapPlace = TapPlaces.Pop();
				SetupTap(_tapPlace);
			}
			else
			{
				_controller.SetHandVisible(false, null);
				_done = true;
			}
		}
		
		
		
		private void OnTap()
		{
			if (_tapLocked == false)
			{
				_tapLocked = true;
				if (HandleTappedPlace())
				{
					// Hidden after an accepted tap; SetupTap shows the hand again for the next
					// target.
					_controller.SetHandVisible(false, null);
				}
				else
				{
					_tapLocked = false;
				}
			}
		}
		
		private bool HandleTappedPlace()
		{
			// The target's GameObject name picks the action; for any other target, the pathfinding
			// result decides whether the tap counts.
			if ("Lever" == _tapPlace.name)
			{
				var lever = _tapPlace.GetComponent<TiledObjects.Lever>();
				Game.Instance.ActiveUnit.Fsm.ChangeState(MovingObject.States.PullLever, lever);
				return true;
			}
			if ("Torch" == _tapPlace.name)
			{
				Game.Instance.ActiveUnit.Fsm.ChangeState(MovingObject.States.PickUpTorch, _tapPlace.GetComponent<TiledObjects.TiledObject>());
				return true;
			}
			if ("BigVase" == _tapPlace.name)
			{
				Game.Instance.ActiveUnit.Fsm.ChangeState(MovingObject.States.SearchVase, _tapPlace.GetComponent<TiledObjects.Vase>());
				return true;
			}
			return Game.Instance.ActiveUnit.GetController().TryFindPathTo(_tapPlace.GetComponent<TiledObjects.TiledObject>());
		}
		
		public void Finish()
		{
			TapPlaces.Clear();
			// After Finish, TapPlaces must be given a new stack before Apply runs again.
			TapPlaces = null;
			UnRegisterEvents();
		}
		
		public bool IsDone()
		{
			return _done;
		}

		public void Update()
		{
			if (_tapPlace != null && _tapPlace.gameObject.activeSelf)
			{
				// Проверяем, что объект _controller не равен null
				if (_controller != null && _controller.HandParent.gameObject.activeSelf)
				{
					// The hand is kept over the target every frame, with z reset to 0.
					NGUIMath.OverlayPosition(_controller.HandParent.transform, _tapPlace);
					_controller.HandParent.transform.SetZ(0);
				}
			}
		}
	}
}
