/*
 * Dialog whose OK button, relabelled as try-again, hides it and retries login.
 */
using UnityEngine;
using UI.Dialogs;
using Universal.Patterns;

namespace MainScreen
{
	public class ConnectionProblemDialog : QuestionDialog
	{
		public ConnectionProblemDialog() : this("ConnectionProblemDialog") { }

		public ConnectionProblemDialog(string path) : base(path)
		{
			// Removes the base dialog's OK handlers so only the retry runs.
			OkButton.onClick.Clear();
			OkButton.onClick.Add(new EventDelegate(OnTryAgainButtonTapped));
		}

		private void OnTryAgainButtonTapped()
		{
			Visible = false;
			SingletonBehaviour<MainMenuController>.Instance.LoginOnNextFrame();
		}
	}
}
