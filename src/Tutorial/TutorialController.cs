/*
 * Runs queued tutorial phases one at a time, and lets them show a pointing hand over a target.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tutorial
{
	public class TutorialController : MonoBehaviour
	{
		public Transform Hand;
		public Transform HandParent;
		public readonly Queue<IPhase> Phases = new Queue<IPhase>();

		IPhase _phase;

		public void SetHandVisible(bool visible, Transform target)
		{
			HandParent.gameObject.SetActive(visible);
			// A null target only changes visibility and leaves the hand where it was.
			if (target != null)
			{
				NGUIMath.OverlayPosition(HandParent, target);
			}
		}

		void Update()
		{
			if (_phase == null)
			{
				if (Phases.Count == 0)
				{
					return;
				}
				// A new phase is applied and updated in the same frame. One that is done at once
				// is finished that frame, and the next phase starts on the following frame.
				_phase = Phases.Dequeue();
				_phase.Apply(this);
			}
			_phase.Update();
			if (_phase.IsDone())
			{
				_phase.Finish();
				_phase = null;
			}
		}
	}
}
