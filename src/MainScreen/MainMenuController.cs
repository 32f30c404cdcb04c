/*
 * When the main menu starts, it begins the login one frame later and may show the rate-us dialog.
 * After a successful connection it requests the profile and checks for a competition, and it may
 * offer a ticket. The _isLoggingIn flag blocks a second login while one is running. Every failure
 * clears that flag and shows a single connection-problem dialog that is reused across failures.
 */
using System.Collections;
using Data;
using LeopotamGroup.Network;
using Player;
using TiledObjects.MovingObjects;
using UI.Dialogs;
using UnityEngine;
using Universal.Patterns;

namespace MainScreen
{
	public class MainMenuController : SingletonBehaviour<MainMenuController>
	{
		ConnectionProblemDialog _connectionProblemDialog;
		bool _isLoggingIn;

		void Start()
		{
			LoginOnNextFrame();
			if (RateUsManager.Instance.Check())
				new RateUsDialog();
		}

		public void LoginOnNextFrame()
		{
			StartCoroutine(LoginRoutine());
		}

		IEnumerator LoginRoutine()
		{
			// Yields one frame, so the login begins only after Start has returned.
			yield return null;
			Login();
		}

		// As NetworkManager.ReConnect: the entry point first, then the socket with the saved credentials; a new account when none are saved.
		void Login()
		{
			NetworkManager network = NetworkManager.Instance;
			// Returns early when already connected or while a login is running, so repeated calls
			// do not start logins side by side.
			if (network.IsConnected || _isLoggingIn)
				return;
			_isLoggingIn = true;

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

				// The account address is the entry point with trailing slashes removed plus
				// "/account"; for example, "x/" becomes "x/account".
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
				{
					OnLoginFailed(err);
					return;
				}
				// The flag is cleared here only on success; every failure path clears it in
				// OnLoginFailed.
				_isLoggingIn = false;
				// The profile and its error are ignored; the competition check runs either way.
				UnitNetworkController.RequestProfile((perr, profile) => NetworkManager.Instance.CheckCompetition(OnCompetitionChecked));
			});
		}

		void OnCompetitionChecked(CompetitionData competition)
		{
			// Offers the ticket only for an active competition whose number differs from the
			// loaded profile's. It offers nothing while no profile is loaded.
			if (competition != null && competition.Active && PlayerProfile.Current != null && PlayerProfile.Current.CompetitionNumber != competition.Number)
				new GrabTicketDialog();
		}

		void OnLoginFailed(string error)
		{
			_isLoggingIn = false;
			Debug.Log("Login failed: " + error);
			// Builds a new dialog only if none was made yet or its root object is gone; otherwise
			// the existing one is shown again.
			if (_connectionProblemDialog == null || _connectionProblemDialog.RootGO == null)
				_connectionProblemDialog = new ConnectionProblemDialog();
			_connectionProblemDialog.Visible = true;
		}
	}
}
