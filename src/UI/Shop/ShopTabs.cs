/*
 * Switches between the powerups, artefacts and IAP viewers. Awake registers Current, finds each
 * viewer anywhere below this object, and creates an offline profile if none exists. It also loads
 * the shop sounds and refreshes settings. Each Show method leaves one viewer active and makes the
 * back button return to the main screen.
 */
using TiledObjects.MovingObjects.Controllers;
using Universal.Sfx;
using UnityEngine;
using Universal.Common;
using LeopotamGroup.Network;
using LeopotamGroup.FX;
using UI;
using GamePlay;
namespace UI.Shop
{
	public class ShopTabs : MonoBehaviour
	{
		public static ShopTabs Current = null;
		PowerupsViewer _powerupsViewer;
		ArtefactsViewer _artefactsViewer;
		IapsViewer _iapsViewer;

		public bool IsIapScreenVisible()
		{
			return _iapsViewer.gameObject.activeSelf;
		}

		void Awake()
		{
			Current = this;

			_powerupsViewer = transform.SeekComponentInAllChildren<PowerupsViewer>();
			_artefactsViewer = transform.SeekComponentInAllChildren<ArtefactsViewer>();
			_iapsViewer = transform.SeekComponentInAllChildren<IapsViewer>();

			// Without a profile, later code that reads PlayerProfile.Current would fail, so an
			// offline match profile is created.
			if (PlayerProfile.Current == null)
			{
				PlayerProfile.CreateOfflineMatchInstance();
			}

			SoundManager.Instance.LoadShopClips();
			Settings.Refresh();
		}

		public void ShowPowerupsTab()
		{
			this._powerupsViewer.gameObject.SetActive(true);
			this._artefactsViewer.gameObject.SetActive(false);
			this._iapsViewer.gameObject.SetActive(false);

			_powerupsViewer.DisplayInventoryScreen();

			// This replaces the ExitTapped handler that DisplayInventoryScreen just set, and both
			// lead to the main screen.
			BackButton.Current.OnExitButtonTapped = () => Game.BackToMainScreen();
		}

		public void ShowIapsTab()
		{
			this._powerupsViewer.gameObject.SetActive(false);
			this._artefactsViewer.gameObject.SetActive(false);
			this._iapsViewer.gameObject.SetActive(true);

			// The IAP viewer uses the shared previewer, so it is switched on explicitly here.
			PreviewItem.Current.gameObject.SetActive(true);

			BackButton.Current.OnExitButtonTapped = () => Game.BackToMainScreen();
		}

		public void ShowArtefactsTab()
		{
			// Hide also hides the shared previewer, which the artefacts tab does not turn back on
			// here.
			_powerupsViewer.Hide();
			this._iapsViewer.gameObject.SetActive(false);
			this._artefactsViewer.gameObject.SetActive(false);
			BackButton.Current.OnExitButtonTapped = () => Game.BackToMainScreen();

			_artefactsViewer.View();
		}
	}
}
