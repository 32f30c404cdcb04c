/*
 * Decides when to show a rate-us prompt and keeps its state in PlayerPrefs. OnAwake loads the
 * state, and OnDestruct and each action save it. While Pending, Check counts distinct UTC days and
 * reports true once the count passes ReminderDelayDays. Later restarts the count, while Never and
 * Done end it and delete the day keys.
 */
using UnityEngine;

namespace MainScreen
{
	public class RateUsManager : Universal.Patterns.SingletonBehaviour<RateUsManager>
	{
		#region Variables
		const int ReminderDelayDays = 3;

		public enum RateUsState
		{
			Pending,
			Done,
			Never
		}

		const string RateUsStatusKey = "rateKey";
		const string LastDateKey = "dKey";
		const string PassedDaysKey = "pdKey";

		RateUsState _state;
		int _lastDayDate;
		int _passedDays;
		#endregion


		#region Properties
		public RateUsState State
		{
			get { return _state; }
		}
		#endregion


		#region MonoBehaviour
		protected override void OnAwake()
		{
			Load();
			DontDestroyOnLoad(gameObject);
		}

		protected override void OnDestruct()
		{
			Save();
		}
		#endregion

		void Load()
		{
			_state = (RateUsState)(PlayerPrefs.GetInt(RateUsStatusKey, 0));

			// Day keys are stored only while Pending, so a missing date means a fresh start: the
			// count begins today and is written at once.
			if (_state == RateUsState.Pending)
			{
				_lastDayDate = PlayerPrefs.GetInt(LastDateKey, -1);
				_passedDays = PlayerPrefs.GetInt(PassedDaysKey, 0);

				if (_lastDayDate == -1)
				{
					Reset();
					Save();
				}
			}
		}

		#region Check logic
		public bool Check()
		{
			if (_state == RateUsState.Pending)
			{
				var dateNow = int.Parse(System.DateTime.UtcNow.ToString("yyyyMMdd"));

				// This counts the distinct days on which Check runs, not elapsed days, and the
				// count stays in memory until the next Save.
				if (dateNow != _lastDayDate)
				{
					Debug.Log(11);
					++_passedDays;
					_lastDayDate = dateNow;
				}

				// With a delay of 3, the prompt fires on the fourth distinct day Check runs after
				// a Reset.
				if (_passedDays > ReminderDelayDays)
				{
					Debug.Log("Fire RateUsDialog...");
					return true;
				}
			}

			return false;
		}

		public void ForceReset()
		{
			Reset();
		}

		void Reset()
		{
			_state = RateUsState.Pending;
			_passedDays = 0;
			_lastDayDate = int.Parse(System.DateTime.UtcNow.ToString("yyyyMMdd"));
		}
		#endregion

		#region Actions
		public void Later()
		{
			Reset();
			Save();
		}

		public void Never()
		{
			_state = RateUsState.Never;
			DeleteDayKeys();
			Save();
		}

		public void Done()
		{
			_state = RateUsState.Done;
			DeleteDayKeys();
			Save();
		}
		#endregion

		void Save()
		{
			PlayerPrefs.SetInt(RateUsStatusKey, (int)_state);

			if (_state == RateUsState.Pending)
			{
				PlayerPrefs.SetInt(PassedDaysKey, _passedDays);
				PlayerPrefs.SetInt(LastDateKey, _lastDayDate);
			}
		}

		void DeleteDayKeys()
		{
			PlayerPrefs.DeleteKey(LastDateKey);
			PlayerPrefs.DeleteKey(PassedDaysKey);
		}
	}
}
