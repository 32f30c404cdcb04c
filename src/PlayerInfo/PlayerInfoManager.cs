/*
 * Runs the player-info screen: a wrapping carousel of character models that the player swipes or
 * taps through, plus the rename, unlock and restore-purchase flows. Start measures the gaps
 * between the children of CharactersRoot, then spins the carousel to the active unit, calling Next
 * once per step. Next and Prev move every model one slot, shift the slot indices, recolour and
 * rescale the models, and preview the unit that arrives in the centre. Two flags gate input:
 * Globals.Instance.UILocked, which is shared with other code, and the local _uiLocked, which an
 * Invoke clears after each slide. Purchases set _isBuying and disconnect the network first, so a
 * disconnect during a purchase does not send the player back to the main screen.
 */
using System.Collections;
using System.Collections.Generic;
using TiledObjects.MovingObjects;
using UI.Dialogs;
using UnityEngine;
using GamePlay;
using Common;
using LeopotamGroup.FX;
using LeopotamGroup.Network;
using Player;
using Data;
using Soomla.Store;
using WrappingManagement;
using Mover = Universal.Common.Mover;
using Shop;
using Misc;
using Universal.Analytics;
using NickNameChoose;
using NGUIExtensions;
using ArabicSupport;
using Debug = UnityEngine.Debug;

namespace PlayerInfo
{
	public class PlayerInfoManager : MonoBehaviour
	{
		/// <summary>
		/// Links one carousel model to the slot it fills right now. neighbourIndex starts equal to
		/// the child index and is shifted by one slot on every Next or Prev, so it indexes
		/// _distances for the slot the model is leaving.
		/// </summary>
		struct TransformNeighbourInfo
		{
			/// <summary>
			/// Just for reference, it is Transform that will be moved
			/// </summary>
			public Transform  Trans;
			/// <summary>
			/// Stores what is the neighbour index on it's left or right
			/// </summary>
			public int neighbourIndex;
		}


		/// <summary>
		/// Gaps from one slot to its neighbouring slots, measured once in Start from the layout in
		/// the scene. A moving model reuses them, so every model lands exactly on a slot.
		/// </summary>
		struct LeftRightDistance
		{
			public float DistanceToLeft;
			public float DistanceToRight;
		}


		/// <summary>
		/// Its PreviewButton and Lock buttons are wired in AttachEvents, and its CharacterData and
		/// IsLocked hold the unit in the centre.
		/// </summary>
		public UIFrame CharacterFrame;
		public Transform CharactersRoot;

		public bool OfflineTest;
		/// <summary>
		/// Widget height the carousel was laid out for. Start scales CharactersRoot by the current
		/// height divided by this value.
		/// </summary>
		public float CharacterFrameOriginalHeight;
		/// <summary>
		/// Length of one slide in seconds. Input unlocks 0.1 s after a slide, and the spin in Start
		/// waits twice this long between steps.
		/// </summary>
		public float SlideTime = 0.25f;
		public GameObject UIEventReceiver;
		public UIButton RenameButton;
		public UIButton RestorePurchasesButton;

		public Camera CurrentCamera;

		public UIInput NickNameField;

		public UIButton BackButton;
		public UIButton FacebookButton;

		public AudioClip UnlockSound;

		UnlockDialog _unlockDialog;
		QuestionDialog _questionDialog;
		QuestionDialog _restorePurchasesDialog;
		TextInfoDialog _errorDialog;
		TextInfoDialog _successDialog;

		/// <summary>
		/// Indexed by slot, not by model, so the array does not change as models move.
		/// </summary>
		LeftRightDistance[] _distances;
		TransformNeighbourInfo[] _neighbourInfo;
		/// <summary>
		/// Child index of the model in the centre slot. Next lowers it by one with wrap-around, and
		/// Prev raises it.
		/// </summary>
		int  _centerIndex = 0;


		/// <summary>
		/// Read in Start from the scale of the centre model and of its right neighbour, and applied
		/// to models as they arrive in or leave the centre.
		/// </summary>
		float _centerScale;
		float _sidesScale;
		
		/// <summary>
		/// Local input lock, set by a drag or a tap and cleared by Unlock through Invoke.
		/// </summary>
		bool _uiLocked;
		/// <summary>
		/// True while an in-app purchase or restore runs with the network disconnected on purpose.
		/// It also blocks a second USD unlock tap.
		/// </summary>
		bool  _isBuying;
		/// <summary>
		/// Captures one entry per child of CharactersRoot. The number of children must not change
		/// later, because every array and index helper depends on it.
		/// </summary>
		void ResolveRefs()
		{
			_distances = new LeftRightDistance[CharactersRoot.childCount];
			_neighbourInfo = new TransformNeighbourInfo[CharactersRoot.childCount];

			for (int i = 0; i < CharactersRoot.childCount; i++)
			{
				_neighbourInfo[i].Trans = CharactersRoot.GetChild(i);
				_neighbourInfo[i].neighbourIndex = i;
			}
		}

		
		/// <summary>
		/// ResolveRefs must run here, before OnEnable and Start use the arrays.
		/// </summary>
		void Awake()
		{
			ResolveRefs();
			_centerIndex = 0;

			if (OfflineTest)
				PlayerProfile.CreatePlayerInfoInstance();

			// Keeps the nickname field from taking taps until AllowUserToChangeNickName turns the
			// collider back on.
			NickNameField.GetComponent<BoxCollider>().enabled = false;

			// Built once here, because SwipeToCharacterIndex yields it on every step.
			SwipeWaiter = new WaitForSeconds(SlideTime * 2);
		}

		
		void OnEnable()
		{
			AttachEvents();
			if (NetworkManager.IsInstanceCreated())
				NetworkManager.Instance.OnNetworkDisconnectedEvent += new NetworkDisconnectedHandler(OnLostConnection);
		}

		/// <summary>
		/// Ignored while _isBuying is set, because the purchase flows disconnect on their own. Also
		/// ignored while a video plays.
		/// </summary>
		void OnLostConnection(string reason)
		{
			if (!_isBuying && !YoutubeManager.Instance.IsVideoPlaying)
			{
				DetachEvents();
				Game.BackToMainScreen();
			}
		}

		IEnumerator Start()
		{
			GoogleAnalyticsV4Extensions.LogScreen("PlayerInfo Screen");
			if (!OfflineTest)
			{
				// Without a live connection the screen cannot load or save unit data, so it leaves
				// at once. OfflineTest skips this check.
				if (!NetworkManager.IsInstanceCreated() || !NetworkManager.Instance.IsConnected)
				{
					DetachEvents();
					Game.BackToMainScreen();
					yield break;
				}
			}

			// Both locks stay set until SwipeToCharacterIndex finishes, so the player cannot drag
			// during the first spin.
			Globals.Instance.UILocked = true;
			_uiLocked = true;
			// Example: a frame widget 540 high with CharacterFrameOriginalHeight 720 scales the
			// carousel to 0.75.
			CharactersRoot.localScale = Vector3.one * (CharacterFrame.GetComponent<UIWidget>().height / CharacterFrameOriginalHeight);
			for (int i = 0; i < CharactersRoot.childCount; i++)
			{
				// Each slot stores its gap to both neighbours, with the index helpers wrapping, so
				// the last slot measures its gap to slot 0.
				_distances[i].DistanceToRight = WrappingManager.Instance.WrappedDistance(_neighbourInfo[i].Trans.position.x, _neighbourInfo[NextIndex(i)].Trans.position.x);
				_distances[i].DistanceToLeft = WrappingManager.Instance.WrappedDistance(_neighbourInfo[PrevIndex(i)].Trans.position.x, _neighbourInfo[i].Trans.position.x);
			}
			_centerScale = _neighbourInfo[_centerIndex].Trans.localScale.x;
			_sidesScale = _neighbourInfo[NextIndex(_centerIndex)].Trans.localScale.x;
			NickNameField.value = Credentials.Instance.DisplayName;

			// Wait an extra time to let the network receive our latest data...
			yield return Globals.Instance.NextFrameWaiter;
			yield return Globals.Instance.NextFrameWaiter;
			// ActiveUnit serves as a child index here, so the order of the children must match the
			// order of the units.
			StartCoroutine(SwipeToCharacterIndex(PlayerProfile.Current.ActiveUnit));
		}

		/// <summary>
		/// Each UIButton list gets one delegate per call. The IapManager events fire the purchase
		/// and restore handlers further down.
		/// </summary>
		void AttachEvents()
		{
			UIEventListener.Get(UIEventReceiver).onDrag += OnDrag;
			RenameButton.onClick.Add(new EventDelegate(OnRenameButtonClicked));
			RestorePurchasesButton.onClick.Add(new EventDelegate(OnRestorePurchasesClicked));
			BackButton.onClick.Add(new EventDelegate(OnBackClicked));
			CharacterFrame.PreviewButton.onClick.Add(new EventDelegate(OnPreviewButtonTapped));
			CharacterFrame.Lock.onClick.Add(new EventDelegate(OnLockButtonTapped));
			NickNameField.onSubmit.Add(new EventDelegate(OnNewNickNameSubmit));
			NickNameField.onValidate = NickNameChooser.CustomValidator;
			FacebookButton.onClick.Add(new EventDelegate(OnFBClicked));
			UIEventListener.Get(NickNameField.gameObject).onSelect += OnNickNameSelected;
			IapManager.Instance.OnChangeNamePurchaseSucceeded += OnNickNameItemBoughtSuccessfully;
			IapManager.Instance.OnUnlockUnitSucceeded += OnUnlockUnitItemBoughtSuccessfully;
			IapManager.Instance.OnPurchaseFailed += OnUserCancelledPurchase;
			IapManager.Instance.OnStoreError += OnStoreError;
			IapManager.Instance.OnRestoreTransactionsStarted += OnRestoreTransactionsStarted;
			IapManager.Instance.OnRestoreTransactionsEnded += OnRestoreTransactionsEnded;
		}

		/// <summary>
		/// Clear empties the whole delegate list of each button and submit event, including any
		/// delegates added elsewhere.
		/// </summary>
		void DetachEvents()
		{
			RenameButton.onClick.Clear();
			RestorePurchasesButton.onClick.Clear();
			BackButton.onClick.Clear();
			CharacterFrame.PreviewButton.onClick.Clear();
			CharacterFrame.Lock.onClick.Clear();
			NickNameField.onSubmit.Clear();
			FacebookButton.onClick.Clear();
			IapManager.Instance.OnChangeNamePurchaseSucceeded -= OnNickNameItemBoughtSuccessfully;
			IapManager.Instance.OnUnlockUnitSucceeded -= OnUnlockUnitItemBoughtSuccessfully;
			IapManager.Instance.OnPurchaseFailed -= OnUserCancelledPurchase;
			IapManager.Instance.OnRestoreTransactionsStarted -= OnRestoreTransactionsStarted;
			IapManager.Instance.OnRestoreTransactionsEnded -= OnRestoreTransactionsEnded;
			IapManager.Instance.OnStoreError -= OnStoreError;
			UIEventListener.Get(UIEventReceiver).onDrag -= OnDrag;
			UIEventListener.Get(NickNameField.gameObject).onSelect -= OnNickNameSelected;
			if (NetworkManager.IsInstanceCreated())
				NetworkManager.Instance.OnNetworkDisconnectedEvent -= OnLostConnection;
		}

		/// <summary>
		/// Wraps forward. With 4 children, NextIndex(3) is 0 and NextIndex(1) is 2.
		/// </summary>
		int NextIndex(int i)
		{
			if (i == CharactersRoot.childCount - 1)
				return 0;
			return i + 1;
		}

		/// <summary>
		/// Wraps backward. With 4 children, PrevIndex(0) is 3.
		/// </summary>
		int PrevIndex(int i)
		{
			if (i == 0)
				return CharactersRoot.childCount - 1;
			return i - 1;
		}
		
		/// <summary>
		/// Only ever steps with Next, so it lowers _centerIndex one slot at a time. With 5
		/// children, going from centre 0 to target 3 takes two steps (0 to 4 to 3), each followed
		/// by a wait of 2 × SlideTime.
		/// </summary>
		IEnumerator SwipeToCharacterIndex(int targetIndex)
		{
			bool isBusy = false;
			// With no slide to do, the unit would never be previewed by a slide callback, so it is
			// previewed here.
			if(_centerIndex == targetIndex)
				PreviewUnit(_centerIndex);
			while(_centerIndex != targetIndex)
			{
				isBusy = true;
				Next();
				yield return SwipeWaiter;
			}
			Globals.Instance.UILocked = false;
			// After at least one slide, the pending Unlock invoke clears _uiLocked instead.
			if(!isBusy)
			_uiLocked = false;

		}

		/// <summary>
		/// unitID is a child index used to index ItemsCollection.Units. The unit is activated on
		/// the server only if the frame shows it as unlocked, and the loading indicator hides 0.5 s
		/// after the reply, whether it failed or not.
		/// </summary>
		void PreviewUnit(int unitID)
		{
			CharacterFrame.CharacterData = ItemsCollection.Units[unitID];
			if (!CharacterFrame.IsLocked)
			{
				Universal.NGUI.LoadingIndicator.Instance().Visible = true;
				UnitNetworkController.ActivateUnit(unitID,
                (err, data) =>
				{
					if (!string.IsNullOrEmpty(err))
						Debug.LogError(err);
					Universal.NGUI.LoadingIndicator.Instance().SetHiddenDelayed(0.5f);
				});
			}
		}
		YieldInstruction SwipeWaiter;
		/// <summary>
		/// Slides every model one slot to the right. The model left of the centre moves into the
		/// centre, and _centerIndex becomes its index.
		/// </summary>
		void Next()
		{
			int backIndex = PrevIndex(_centerIndex);
			for (int i = 0; i < _neighbourInfo.Length; i++)
			{
				bool comingToCenter = backIndex == i;
				// Copied into locals inside the loop, so each callback captures the values of its
				// own iteration.
				int unitID = i;
				Mover.MoveBy(
					_neighbourInfo[i].Trans,
					_distances[_neighbourInfo[i].neighbourIndex].DistanceToRight * Vector3.right, SlideTime,
					delegate
					{
						if (comingToCenter) 
							PreviewUnit( unitID ); 
					}, false);
				if (comingToCenter)
				{
					// The arriving model fades to white and grows to the centre scale, while every
					// other model shrinks to the side scale.
					TweenColor.Begin(_neighbourInfo[i].Trans.GetComponentInChildren<SkinnedMeshRenderer>().gameObject, SlideTime, Color.white);
					TweenScale.Begin(_neighbourInfo[i].Trans.gameObject, SlideTime, Vector3.one * _centerScale);
				}
				else
					TweenScale.Begin(_neighbourInfo[i].Trans.gameObject, SlideTime, Vector3.one * _sidesScale);
				// The model leaving the centre fades to black.
				if (_centerIndex == i)
					TweenColor.Begin(_neighbourInfo[i].Trans.GetComponentInChildren<SkinnedMeshRenderer>().gameObject, SlideTime, Color.black);
				_neighbourInfo[i].neighbourIndex = NextIndex(_neighbourInfo[i].neighbourIndex);
			}
			_centerIndex = PrevIndex(_centerIndex);
			// Clears _uiLocked shortly after the slide ends. The extra 0.1 s covers the slide
			// finishing late.
			Invoke ( "Unlock", SlideTime + 0.1f );
		}
			
		/// <summary>
		/// Mirror of Next: every model slides one slot to the left, using DistanceToLeft. The model
		/// right of the centre arrives, and _centerIndex moves forward.
		/// </summary>
		void Prev()
		{
			int nextIndex = NextIndex(_centerIndex);
			for (int i = 0; i < _neighbourInfo.Length; i++)
			{
				bool comingToCenter = nextIndex == i;
				int unitID = i;
				Mover.MoveBy(
					_neighbourInfo[i].Trans,
					_distances[_neighbourInfo[i].neighbourIndex].DistanceToLeft  * Vector3.left, SlideTime, 
					delegate
					{ 
						if (comingToCenter) 
							PreviewUnit( unitID ); 
					}, false);
				if (nextIndex == i)
				{
					TweenColor.Begin(_neighbourInfo[i].Trans.GetComponentInChildren<SkinnedMeshRenderer>().gameObject, SlideTime, Color.white);
					TweenScale.Begin(_neighbourInfo[i].Trans.gameObject, SlideTime, Vector3.one * _centerScale);
				}
				else
					TweenScale.Begin(_neighbourInfo[i].Trans.gameObject, SlideTime, Vector3.one * _sidesScale);
				if (_centerIndex == i)
					TweenColor.Begin(_neighbourInfo[i].Trans.GetComponentInChildren<SkinnedMeshRenderer>().gameObject, SlideTime, Color.black);
				_neighbourInfo[i].neighbourIndex = PrevIndex(_neighbourInfo[i].neighbourIndex);
			}
			_centerIndex = NextIndex(_centerIndex);
			Invoke ( "Unlock", SlideTime + 0.1f );
		}
			
	
		/// <summary>
		/// The dialog is created on first use. Its close list is cleared before the new callback
		/// goes in, so only the latest OnClose runs.
		/// </summary>
		void ShowError(string error, EventDelegate.Callback OnClose)
		{
			if (_errorDialog == null)
				_errorDialog = new TextInfoDialog("ErrorDialog1");
			_errorDialog.Text.text = error;
			_errorDialog.Visible = true;
			_errorDialog.CloseButton.onClick.Clear();
			_errorDialog.CloseButton.onClick.Add(new EventDelegate(OnClose));
		}
		void ShowSuccess(string successText, EventDelegate.Callback OnClose)
		{
			if (_successDialog == null)
				_successDialog = new TextInfoDialog("SuccessDialog1");
			_successDialog.Text.text = successText;
			_successDialog.Visible = true;
			_successDialog.CloseButton.onClick.Clear();
			_successDialog.CloseButton.onClick.Add(new EventDelegate(OnClose));
		}
		/// <summary>
		/// Needs at least three characters: "ab" fails, "abc" passes. Other rules come from
		/// NickNameChooser.CustomValidator as onValidate.
		/// </summary>
		bool VerifyText()
		{
			if (string.IsNullOrEmpty(NickNameField.value) || NickNameField.value.Length <= 2)
				return false;
			return true;
		}

		void Unlock()
		{
			_uiLocked = false;
		}
		/// <summary>
		/// Any positive horizontal drag calls Next, and any other drag calls Prev. Only one slide
		/// starts per lock cycle, so a long drag moves just one slot.
		/// </summary>
		public void OnDrag(GameObject go,Vector2 move )
		{
			if (Globals.Instance.UILocked || _uiLocked)
				return;
			_uiLocked = true;
			if (move.x > 0)
				Next();
			else
				Prev();
		}

		/// <summary>
		/// Asks whether to buy a rename, showing the price from ItemsCollection.ChangeNickName. OK
		/// leads to OnOkChangeNameTapped.
		/// </summary>
		void OnRenameButtonClicked()
		{
			if (Globals.Instance.UILocked || _uiLocked)
				return;

			if (_questionDialog == null)
				_questionDialog = new QuestionDialog("QuestionDialog1");
			_questionDialog.CancelButton.onClick.Clear();
			_questionDialog.OkButton.onClick.Clear();
			_questionDialog.CancelButton.onClick.Add(new EventDelegate(OnCloseChangeNameDialogTapped));
			_questionDialog.OkButton.onClick.Add(new EventDelegate(OnOkChangeNameTapped));
			_questionDialog.Text.text = string.Format(Localization.Get("player-info.change-nickname.text"), ItemsCollection.ChangeNickName.RealCurrencyPrice).FixRtl();
			_questionDialog.Visible = true;
		}

		void OnRestorePurchasesClicked()
		{
			if (Globals.Instance.UILocked || _uiLocked)
				return;
			if (_restorePurchasesDialog == null)
				_restorePurchasesDialog = new QuestionDialog("RestorePurchasesDialog");
			_restorePurchasesDialog.CancelButton.onClick.Clear();
			_restorePurchasesDialog.OkButton.onClick.Clear();
			_restorePurchasesDialog.CancelButton.onClick.Add(new EventDelegate(OnCloseRestorePurchasesDialogTapped));
			_restorePurchasesDialog.OkButton.onClick.Add(new EventDelegate(OnOkTappedRestorePurchasesDialog));
			_restorePurchasesDialog.Visible = true;
		}

		void OnBackClicked()
        {
			DetachEvents();
			Game.BackToMainScreen();
		}


		void OnFBClicked()
		{

		}

		/// <summary>
		/// Sets _isBuying before disconnecting, so OnLostConnection does not leave the screen. The
		/// result arrives through the IapManager events wired in AttachEvents.
		/// </summary>
		void OnOkChangeNameTapped()
		{
			_isBuying = true;
			Universal.NGUI.LoadingIndicator.Instance().Visible = true;
			GoogleAnalyticsV4Extensions.LogEvent("PlayerInfo", "Buy Attempt", Data.ItemsCollection.ChangeNickName.ID, 1L);
			NetworkManager.Instance.Disconnect(null);
			StoreInventory.BuyItem(ItemsCollection.ChangeNickName.ID);
			OnCloseChangeNameDialogTapped();
		}
		/// <summary>
		/// Kills the dialog and drops the reference, so the next use of _questionDialog builds a
		/// fresh one.
		/// </summary>
		void OnCloseChangeNameDialogTapped()
		{
			Debug.Log("OnCloseChangeNameDialogTapped");
			if (_questionDialog != null)
			{
				_questionDialog.OkButton.onClick.Clear();
				_questionDialog.CancelButton.onClick.Clear();
				_questionDialog.Visible = false;
				_questionDialog.Kill();
				_questionDialog = null;
			}
		}
		/// <summary>
		/// Sets _isBuying and disconnects for the same reason as a purchase.
		/// OnRestoreTransactionsEnded reconnects afterwards.
		/// </summary>
		void OnOkTappedRestorePurchasesDialog()
		{
			_isBuying = true;
			Universal.NGUI.LoadingIndicator.Instance().Visible = true;
			SoomlaStore.RestoreTransactions();
			if (_restorePurchasesDialog != null)
			{
				_restorePurchasesDialog.OkButton.onClick.Clear();
				_restorePurchasesDialog.CancelButton.onClick.Clear();
				_restorePurchasesDialog.Kill();
				_restorePurchasesDialog = null;
			}
		}
		/// <summary>
		/// Only hides the dialog and keeps the instance, so OnRestorePurchasesClicked reuses it and
		/// wires it again.
		/// </summary>
		void OnCloseRestorePurchasesDialogTapped()
		{
			Debug.Log("OnCloseRestorePurchasesDialogTapped");
			_restorePurchasesDialog.OkButton.onClick.Clear();
			_restorePurchasesDialog.CancelButton.onClick.Clear();
			_restorePurchasesDialog.Visible = false;
		}

		void OnCloseSuccessDialogTapped()
		{
			if (_successDialog != null)
			{
				_successDialog.CloseButton.onClick.Clear();
				_successDialog.Visible = false;
				_successDialog.Kill();
				_successDialog = null;
			}
			
		}
		void OnCloseFailDialogTapped()
		{
			if (_errorDialog != null)
			{
				_errorDialog.CloseButton.onClick.Clear();
				_errorDialog.Visible = false;
				_errorDialog.Kill();
				_errorDialog = null;
			}
		}

		/// <summary>
		/// Also runs when the field loses focus. Invalid text replays the field's TweenPosition
		/// from its start and gives focus back. Valid text asks for confirmation through the shared
		/// _questionDialog.
		/// </summary>
		void OnNewNickNameSubmit()
		{
			Debug.Log("OnNewNickNameSubmit");
			if (!VerifyText())
			{
				NickNameField.GetComponent<TweenPosition>().enabled = true;
				NickNameField.GetComponent<TweenPosition>().ResetToBeginning();
				NickNameField.GetComponent<TweenPosition>().PlayForward();
				AllowUserToChangeNickName();
				return;
			}
			if (_questionDialog == null)
				_questionDialog = new QuestionDialog("QuestionDialog1");
			_questionDialog.Text.text = string.Format(Localization.Get("change-nickname.confirm"), NickNameField.value).FixRtl();
			_questionDialog.CancelButton.onClick.Clear();
			_questionDialog.OkButton.onClick.Clear();
			_questionDialog.CancelButton.onClick.Add(new EventDelegate(OnUserResumeChangeNickname));
			_questionDialog.OkButton.onClick.Add(new EventDelegate(OnUserConfirmNewNickname));
			_questionDialog.Visible = true;
		}

		/// <summary>
		/// A paid rename only opens the nickname field for editing. The new name is sent later, in
		/// OnUserConfirmNewNickname.
		/// </summary>
		void OnNickNameItemBoughtSuccessfully()
		{
			_isBuying = false;
			AllowUserToChangeNickName();
		}

		/// <summary>
		/// Finishes the USD unlock on the server. Only on success does it play the unlock sound and
		/// show the unit as unlocked.
		/// </summary>
		void OnUnlockUnitItemBoughtSuccessfully(PurchasableVirtualItem item)
		{
			Universal.NGUI.LoadingIndicator.Instance().Visible = true;
			Globals.Instance.UILocked = false;
			_isBuying = false;
			IapManager.FinalizeUnitUnlockOnServer(item.ItemId, isSuccessfull =>
			{
				if (isSuccessfull)
				{
					SoundManager.Instance.PlayFX(UnlockSound, true);
					CharacterFrame.IsLocked = false;
				}
				Universal.NGUI.LoadingIndicator.Instance().SetHiddenDelayed(1);
			});
		}

		/// <summary>
		/// Reconnects first, then resets the purchase flags by reusing the cancel handler, whatever
		/// the reconnect result.
		/// </summary>
		void OnStoreError(int errorCode)
		{
			NetworkManager.Instance.ReConnect((reconnectErr, reconnectData) => OnUserCancelledPurchase(null));
		}
		void OnUserCancelledPurchase(PurchasableVirtualItem item)
		{
			Globals.Instance.UILocked = false;
			_isBuying = false;
		}


		void OnRestoreTransactionsStarted()
		{
			Universal.NGUI.LoadingIndicator.Instance().Visible = true;
			Debug.Log("OnRestoreTransactionsStarted");
		}
		/// <summary>
		/// Reconnects before showing the result dialog, because the restore ran with the network
		/// disconnected.
		/// </summary>
		void OnRestoreTransactionsEnded(bool result)
		{
			Debug.Log("OnRestoreTransactionsEnded:" + result);
			_isBuying = false;
			Universal.NGUI.LoadingIndicator.Instance().Visible = true;
			NetworkManager.Instance.ReConnect((reconnectErr, reconnectData) =>
				{
					if (!string.IsNullOrEmpty(reconnectErr))
						Debug.LogError(reconnectErr);
					Universal.NGUI.LoadingIndicator.Instance().Visible = false;
					if (result)
					{
						ShowSuccess(ArabicFixer.Fix(Localization.Get("restore-transactions.success"), true, false),OnCloseSuccessDialogTapped);
					}
					else
						ShowError(ArabicFixer.Fix(Localization.Get("restore-transactions.fail"), true, false),OnCloseFailDialogTapped);
				});

		}

		void OnNickNameSelected(GameObject go, bool isSelected)
		{
			if (isSelected == false)
				OnNewNickNameSubmit();
		}
		void OnUserResumeChangeNickname()
		{
			AllowUserToChangeNickName();
		}
		/// <summary>
		/// Blocks the field while the request runs. An error or any non-empty data counts as a
		/// failure and shows data, or err if data is null. Only a reply with neither saves the name
		/// locally, marks the credentials as no longer fresh and sets Chances to 0.
		/// </summary>
		void OnUserConfirmNewNickname()
		{
			NickNameField.GetComponent<BoxCollider>().enabled = false;
			NickNameField.isSelected = false;
			OnCloseChangeNameDialogTapped();
			Universal.NGUI.LoadingIndicator.Instance().Visible = true;
			UnitNetworkController.ChangeNickName(NickNameField.value, (err, data) =>
				{
					Universal.NGUI.LoadingIndicator.Instance().Visible = false;
					if (!string.IsNullOrEmpty(err) || !string.IsNullOrEmpty(data))
					{
						if(!string.IsNullOrEmpty(err))
							Debug.LogError(err);
						ShowError(data ?? err,()=>{OnCloseNicknameAlreadyUsedDialogTapped();});
					}
					else if (string.IsNullOrEmpty(data))
					{
						Credentials.Instance.ChangeNickName(NickNameField.value);
						Credentials.Instance.Fresh = false;
						PlayerProfile.Current.Chances = 0;
					}
				});
		}
		/// <summary>
		/// Closes the error and gives the nickname field focus again, so the player can try another
		/// name.
		/// </summary>
		void OnCloseNicknameAlreadyUsedDialogTapped()
		{
			OnCloseFailDialogTapped();
			AllowUserToChangeNickName();
		}

		/// <summary>
		/// Selection is set now and again one frame later through the coroutine.
		/// </summary>
		void AllowUserToChangeNickName()
		{
			NickNameField.GetComponent<BoxCollider>().enabled = true;
			NickNameField.isSelected = true;
			StartCoroutine(DelayedSelectNickNameField());
		}

		IEnumerator DelayedSelectNickNameField()
		{
			yield return null;
			NickNameField.isSelected = true;
		}

		void OnPreviewButtonTapped()
		{
			if (CharacterFrame.CharacterData != null)
			YoutubeManager.Instance.PlayVideo(CharacterFrame.CharacterData.VideoID, 360);
		}

		/// <summary>
		/// Handlers are added on every open and removed by OnDialogCloseTapped. The coin button is
		/// disabled when Coins is below CoinsPrice, for example 90 coins against a price of 100.
		/// </summary>
		void OnLockButtonTapped()
		{
			if (!Globals.Instance.UILocked)
			{
				if (_unlockDialog == null)
					_unlockDialog = new UnlockDialog("UnlockDialog");
				_unlockDialog.Visible = true;
				_unlockDialog.CloseButton.onClick.Add(new EventDelegate(OnDialogCloseTapped));
				_unlockDialog.CoinsUnlockButton.onClick.Add(new EventDelegate(OnCoinsUnlockTapped));
				_unlockDialog.CoinsUnlockButton.GetComponentInChildren<UILabel>().text = CharacterFrame.CharacterData.CoinsPrice.ToString();
				_unlockDialog.UsdUnlockButton.GetComponentInChildren<UILabel>().text = ItemsCollectionUtils.GetIapItem(CharacterFrame.CharacterData.IapItemID).RealCurrencyPrice.ToString();
				_unlockDialog.UsdUnlockButton.onClick.Add(new EventDelegate(OnUsdUnlockTapped));
				_unlockDialog.Text.text = Localization.Get("unlock-dialog.text").FixRtl();
				if (PlayerProfile.Current.Coins < CharacterFrame.CharacterData.CoinsPrice)
				{
					_unlockDialog.CoinsUnlockButton.GetComponent<BoxCollider>().enabled = false;
					_unlockDialog.CoinsUnlockButton.SetState(UIButtonColor.State.Disabled, true);
				}
				else
				{
					_unlockDialog.CoinsUnlockButton.GetComponent<BoxCollider>().enabled = true;
					_unlockDialog.CoinsUnlockButton.SetState(UIButtonColor.State.Normal, true);
				}
			}
		}

		/// <summary>
		/// Releases the global lock set by OnCoinsUnlockTapped once the server replies, whether or
		/// not it reported an error.
		/// </summary>
		void BuySelectedUnit()
		{
			Universal.NGUI.LoadingIndicator.Instance().Visible = true;
			UnitNetworkController.BuyUnitCoins(CharacterFrame.CharacterData.ID_INT,
                                                       (err, data) =>
			{
				if (!string.IsNullOrEmpty(err))
					Debug.LogError(err);
				else
				{
					SoundManager.Instance.PlayFX(UnlockSound, true);
					CharacterFrame.IsLocked = false;
				}
				if (_unlockDialog != null)
					_unlockDialog.Visible = false;
				Globals.Instance.UILocked = false;
				Universal.NGUI.LoadingIndicator.Instance().SetHiddenDelayed(1);
			});

		}

		/// <summary>
		/// Same server flow as BuySelectedUnit, but without the sound and without releasing
		/// Globals.Instance.UILocked.
		/// </summary>
		void UnlockSelectedUnit()
		{
			Universal.NGUI.LoadingIndicator.Instance().Visible = true;
			UnitNetworkController.UnlockUnit(CharacterFrame.CharacterData.ID_INT,
                                                     (err, data) =>{
				if (!string.IsNullOrEmpty(err))
					Debug.LogError(err);
				else
				{Debug.Log(data);
					Debug.Log("Play Sound of Unlock.");
					CharacterFrame.IsLocked = false;
				}
				if (_unlockDialog != null)
					_unlockDialog.Visible = false;
				Debug.Log("here...");
				Universal.NGUI.LoadingIndicator.Instance().SetHiddenDelayed(1);
			});
		}

		/// <summary>
		/// OnDialogCloseTapped must run before the lock is set, because it does nothing while
		/// UILocked is true.
		/// </summary>
		void OnCoinsUnlockTapped()
		{
			if (!Globals.Instance.UILocked)
			{
				OnDialogCloseTapped();
				Globals.Instance.UILocked = true;
				BuySelectedUnit();
			}
			else
				Debug.Log("Ignore multiple coins unlock taps...");
		}

		/// <summary>
		/// The purchase result comes through OnUnlockUnitItemBoughtSuccessfully,
		/// OnUserCancelledPurchase or OnStoreError.
		/// </summary>
		void OnUsdUnlockTapped()
		{
			if (!_isBuying)
			{
				_isBuying = true;
				OnDialogCloseTapped();
                Universal.NGUI.LoadingIndicator.Instance().Visible = true;
				GoogleAnalyticsV4Extensions.LogEvent("PlayerInfo", "Buy Attempt", CharacterFrame.CharacterData.IapItemID, 1L);
				NetworkManager.Instance.Disconnect(null);
				StoreInventory.BuyItem(CharacterFrame.CharacterData.IapItemID);
			}
			else
				Debug.Log("Ignore multiple unlock usd taps...");
		}

		/// <summary>
		/// Skipped while the global lock is set, so the dialog and its handlers stay in place.
		/// </summary>
		void OnDialogCloseTapped()
		{
			if (!Globals.Instance.UILocked)
			{
				_unlockDialog.CoinsUnlockButton.onClick.Clear();
				_unlockDialog.UsdUnlockButton.onClick.Clear();
				_unlockDialog.CloseButton.onClick.Clear();
				_unlockDialog.Visible = false;
			}

		}

		/// <summary>
		/// Tapping the right neighbour of the centre calls Prev, and tapping the left neighbour
		/// calls Next. With 5 children and centre 2, tapping 3 centres 3, tapping 1 centres 1, and
		/// tapping 4 only releases the lock.
		/// </summary>
		public void OnCharacterTapped(int i)
		{
			if (Globals.Instance.UILocked || _uiLocked)
				return;
			_uiLocked = true;
			Debug.Log(_centerIndex);
			int nextIndex = NextIndex(_centerIndex);
			if (nextIndex == i)
				Prev();
			else
			{
				int prevIndex = PrevIndex(_centerIndex);
			
				if (prevIndex == i)
					Next();
				else
					_uiLocked = false;
			}
		}
	}
}
