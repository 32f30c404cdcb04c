using System.Collections;
using LeopotamGroup.Network;
using Player;
using UnityEngine;
using Universal.Patterns;

namespace MainScreen
{
	public class MainMenuController : SingletonBehaviour<MainMenuController>
	{
		ConnectionProblemDialog _connectionProblemDialog;

		public void LoginOnNextFrame()
		{
			StartCoroutine(LoginRoutine());
		}

		IEnumerator LoginRoutine()
		{
			yield return null;
			Login();
		}

		// As NetworkManager.ReConnect: the entry point first, then the socket with the saved credentials; a new account when none are saved.
		void Login()
		{
			NetworkManager network = NetworkManager.Instance;
			if (network.IsConnected)
				return;

			network.RequestEntryPoint(network.EntryPointAddress, (err, entryUrl) =>
			{
				if (err != null)
				{
					OnLoginFailed(err);
					return;
				}

				if (Credentials.Instance.IsSavedBefore())
				{
					Connect(entryUrl);
					return;
				}

				network.CreateAccount(network.EntryPointAddress.TrimEnd('/') + "/account", null, (cerr, login, password) =>
				{
					if (cerr != null)
					{
						OnLoginFailed(cerr);
						return;
					}

					Credentials.Instance.Set(login, password);
					Connect(entryUrl);
				});
			});
		}

		void Connect(string entryUrl)
		{
			Credentials credentials = Credentials.Instance;
			NetworkManager.Instance.Connect(entryUrl, credentials.UserName, credentials.Password, (err, data) =>
			{
				if (err != null)
					OnLoginFailed(err);
			});
		}

		void OnLoginFailed(string error)
		{
			Debug.Log("Login failed: " + error);
			if (_connectionProblemDialog == null || _connectionProblemDialog.RootGO == null)
				_connectionProblemDialog = new ConnectionProblemDialog();
			_connectionProblemDialog.Visible = true;
		}
	}
}
