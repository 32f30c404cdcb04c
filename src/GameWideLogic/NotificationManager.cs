using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Universal.Patterns;

namespace GameWideLogic {
	/// <summary>
	/// Base class for notification components.
	/// </summary>
	public class Notification : MonoBehaviour {
	}

	/// <summary>
	/// Keeps a stack of pending notifications for the lifetime of the singleton.
	/// </summary>
	public class NotificationManager : SingletonBehaviour<NotificationManager> {
		/// <summary>
		/// Created in OnAwake, so it is null before that runs. OnDestruct only empties it and does
		/// not destroy the notification components.
		/// </summary>
		private Stack<Notification> _notifications;

		protected override void OnAwake() {
			_notifications = new Stack<Notification>();
		}

		protected override void OnDestruct() {
			_notifications.Clear();
		}

		private void CheckServer() { }
	}
}
