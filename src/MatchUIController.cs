/*
 * Runs the in-match HUD: the turn clock, the torch arrow, the exit and skip buttons, the surrender
 * question and the end-of-match dialog. Awake finds or creates the torch arrow and wires the
 * buttons, except in the Tutorial scene. MatchReady must be called once a Match instance exists;
 * it subscribes to turn switches and sets the clock duration. OnDisable undoes this and disposes
 * both dialogs. TorchArrowFollow pins an arrow to the edge of its parent widget, pointing toward a
 * target the camera cannot see.
 */
using System;
using GamePlay;
using Universal.Analytics;
using Universal.Common;
using Universal.NGUI;
using Universal.Patterns;
using UnityEngine;
using UI.Dialogs;
using UnityEngine.SceneManagement;

public class MatchUIController : MonoBehaviour
{
	private QuestionDialog _questionDialog;
	private EndOfMatchDialog _endOfMatchDialog;
	public System.Action OnPowerUpButtonTapped;
	
	public UILabel PlayerHud;
	public UILabel EnemyHud;

	public UICamera UiCamera;
	public Camera WorldCamera;
	
	//Arrow to torch
	private UISprite _torchArrow;
	
	// Timer clock
	public Clock TimeClock;
	

	public UIButton ExitButton;
	public UIButton SkipTurnButton;
	
	private UIRoot _uiRoot;

	private void Awake()
	{
		// Needed before ResolveReferences, which parents a newly created arrow under this root.
		_uiRoot = FindObjectOfType<UIRoot>();

		ResolveReferences();
		AttachHandlers();
	}

	private void Start()
	{
		// Clock, arrow and buttons stay hidden until MatchReady, turn switches or TorchArrowFollow
		// show them.
		TimeClock.gameObject.SetActive(false);
		_torchArrow.gameObject.SetActive(false);
		SetSkipButtonVisible(false);
	}

	public void MatchReady()
	{
		if (!Match.IsInstanceCreated())
		{
			Debug.LogError("Match ready without instance of match.... ");
		}
		// Removed again in DetachHandlers when this component is disabled.
		Match.Instance.OnTurnSwitched += OnTurnSwitched;
		TimeClock.gameObject.SetActive(true);
		TimeClock.Duration = Match.Instance.TurnInterval;

		GoogleAnalyticsV4Extensions.LogScreen("Match Screen");
	}
	
	private void ResolveReferences()
	{
		_torchArrow = Names.FindComponentOfName<UISprite>("TorchArrow", false);
		if (_torchArrow == null)
		{
			var go = UI.Factory.CreateWidget("Level/TorchArrowRect", _uiRoot.gameObject);
			
			_torchArrow = go.GetComponentInChildren<UISprite>();
			go.SetAnchor();
		}
	}
	
	private void OnTurnSwitched()
	{
		// The buttons show only while it is the local player's turn.
		SetSkipButtonVisible(Match.Instance.LocalPlayerTurn);
	}
	
	private void AttachHandlers()
	{
		string sceneName = SceneManager.GetActiveScene().name;
		// In the Tutorial scene the buttons keep whatever listeners the scene gave them.
		if ("Tutorial" == sceneName)
		{
			return;
		}

		ExitButton.onClick.Clear();
		ExitButton.onClick.Add(new EventDelegate(OnExitButtonTapped));

		SkipTurnButton.onClick.Clear();
		SkipTurnButton.onClick.Add(new EventDelegate(OnSkipTurnButtonTapped));


		if (!Match.IsInstanceCreated() || Match.Instance.IsNextMatchAvailable == false)
		{
			SetSkipButtonVisible(false);
		}
	}

	/// <summary>
	/// Exit and skip always share visibility.
	/// </summary>
	public void SetSkipButtonVisible(bool value)
	{
		SkipTurnButton.gameObject.SetActive(value);
		ExitButton.gameObject.SetActive(value);
	}
	
	private void DetachHandlers()
	{
		ExitButton.onClick.Clear();
		SkipTurnButton.onClick.Clear();

		if (Match.IsInstanceCreated())
		{
			Match.Instance.OnTurnSwitched -= OnTurnSwitched;
		}
	}

	private void OnSkipTurnButtonTapped()
	{
		if (Match.IsInstanceCreated())
		{
			GoogleAnalyticsV4Extensions.LogEvent(@"Match", @"Skip Turn", string.Empty, 0L);
			Match.Instance.SwitchTurn();
		}
	}
	
	private void CreateQuestionDialog()
	{
		// Built once; listeners are added only here, so reopening the dialog does not stack
		// delegates.
		if (_questionDialog == null)
		{
			_questionDialog = new QuestionDialog("QuestionDialog2");
			
			_questionDialog.CancelButton.onClick.Add(new EventDelegate(CloseQuestionDialog));
			_questionDialog.OkButton.onClick.Add(new EventDelegate(Surrender));
		}
	}

	private void OnExitButtonTapped()
	{
		CreateQuestionDialog();
		_questionDialog.TextLocalize._key = "ui.question-message";
		_questionDialog.Visible = true;
	}

	public void EndMatch(bool isWinner, float secondsElapsed)
	{
		if (_questionDialog != null)
		{
			// Removes any open surrender question so it cannot sit over the end-of-match dialog.
			_questionDialog.Kill();
		}
		
		string prefab = Localization.language == "Arabic"? "EndOfMatchDialogAr" : "EndOfMatchDialog";
		_endOfMatchDialog = new EndOfMatchDialog(isWinner, secondsElapsed, prefab);
		_endOfMatchDialog.OkButton.onClick.Add(new EventDelegate(ConfirmEndMatch));
	}

	private void ConfirmEndMatch()
	{
		// The match is torn down before the Shop scene replaces this one.
		Match.Instance.DeInit();
		SceneManager.LoadScene("Shop");
	}

	private void Surrender()
	{
		SetSkipButtonVisible(false);
		
		CloseQuestionDialog();
		Match.Instance.EndMatch(Match.MatchStatusEnum.RETREAT, null);
		GoogleAnalyticsV4Extensions.LogEvent(@"Match", @"Retreat", string.Empty);
	}

	private void CloseQuestionDialog()
	{
		_questionDialog.Visible = false;
	}

	private void OnDisable()
	{
		DetachHandlers();
		DestroyQuestionDialog();
		DestroyEndOfMatchDialog();
	}

	private void DestroyQuestionDialog()
	{
		// Clearing the field makes CreateQuestionDialog build a fresh dialog next time.
		if (_questionDialog != null)
		{
			_questionDialog.Dispose();
		}
	
		_questionDialog = null;
	}

	private void DestroyEndOfMatchDialog()
	{
		if (_endOfMatchDialog != null)
		{
			_endOfMatchDialog.Dispose();
		}
	
		_endOfMatchDialog = null;
	}

	private void Update()
	{
	
		// Space skips only while the skip button is visible, that is, on the local player's turn.
		if(Input.GetKeyUp(KeyCode.Space) && SkipTurnButton.gameObject.activeSelf)
		{
			OnSkipTurnButtonTapped();
		}
	
		if(SceneManager.GetActiveScene().name != "Tutorial" && Input.GetKeyDown(KeyCode.Escape))
		{
			OnExitButtonTapped();
		}
	}

	public void TorchArrowUnFollow()
	{
		_torchArrow.gameObject.SetActive(false);
	}
	
	
	// Обновляет положение указателя на факел
	public void TorchArrowFollow(Transform nearestTreasure, Transform camera)
	{	
		// The arrow shows only while the target lies outside the camera view.
		_torchArrow.gameObject.SetActive(!CameraFollow.IsPointVisible(camera.GetComponent<Camera>(), nearestTreasure.transform.position));
		Vector3 direction = nearestTreasure.position - camera.position;
		
		// Flattening z keeps the rotation about the screen's z axis.
		direction.z = 0;
		
		if (_torchArrow.gameObject.activeSelf)
		{
			// Рассчитываем поворот для указателя
			Quaternion rotation = Quaternion.FromToRotation(Vector3.right, direction);
			_torchArrow.transform.rotation = rotation; // Устанавливаем поворот указателя
			
			
			// The angle is read back in degrees in the range 0 to 360 and picks the screen edge.
			// Top is tested first, then bottom, left and right.
			float angle = _torchArrow.transform.localRotation.eulerAngles.z; // Получаем угол поворота в градусах
			UIWidget widget = _torchArrow.transform.parent.GetComponent<UIWidget>();
			Vector3 position = _torchArrow.transform.localPosition;
			

			if (angle.WithinRange(45, 135)) // Проверка - сверху экрана
			{
				// Top edge: angle 90 gives t 0.5 and x 0, the centre; angle 45 gives t 1, the
				// right corner.
				float t = (135 - angle) / 90.0f; // Нормализация угла в диапазоне [45..135]
				float x = Mathf.Lerp(-widget.width * 0.5f, widget.width * 0.5f, t);
				position.x = x;
				position.y = widget.height * 0.5f;
			}
			else if(angle.WithinRange(225, 315))
			{
				// Bottom edge: angle 225 gives t 0, the left corner; angle 315 gives t 1, the
				// right corner.
				float t = 1.0f - (315 - angle) / 90.0f; // Нормализация угла в диапазоне [225..315]
				float x = Mathf.Lerp(-widget.width * 0.5f, widget.width * 0.5f, t);
				position.x = x;
				position.y = -widget.height * 0.5f;
			}

			else if (angle.WithinRange(135, 225)) // Проверка - слева экрана
			{
				// Left edge: angle 135 gives t 1 and y at the top; angle 225 gives t 0 and y at
				// the bottom.
				float t = (225 - angle) / 90.0f; // Нормализация угла в диапазоне [135..225]
				float x = Mathf.Lerp(-widget.height * 0.5f, widget.height * 0.5f, t);
				position.x = -widget.width * 0.5f;
				position.y = x;
			}
			else // Проверка - справа экрана
			{
				if (angle.WithinRange(315, 360)) 
				{
					// Shifting 315..360 to -45..0 makes the right edge one range; for example, 330
					// becomes -30.
					angle = angle - 360;
				}

				if (angle.WithinRange(-45, 45)) 
				{
					// Angle 0 gives t 0.5 and y 0; angle 45 puts the arrow at the top-right corner
					// and angle -45 at the bottom-right corner.
					float t = (45 - angle) / 90.0f; // Нормализация угла в диапазоне [-45..45]
					float x = Mathf.Lerp(widget.height * 0.5f, -widget.height * 0.5f , t);
					position.x = widget.width * 0.5f;
					position.y = x;
				}
				
			}
			_torchArrow.transform.localPosition = position;
		}
	}
}
