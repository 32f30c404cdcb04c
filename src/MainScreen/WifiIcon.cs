/*
 * Shows network reachability as an icon. Start asks NetworkManager for an entry point at
 * MasterAddress and marks the status Connecting meanwhile, then NoWifi if the callback gets an
 * error or WifiFound otherwise. The WifiStatus setter drives all the visuals, and Awake publishes
 * the instance in Current.
 */
using UnityEngine;
using LeopotamGroup.Network;

namespace MainScreen
{
	public class WifiIcon : MonoBehaviour
	{
		public UISprite NoWifiIcon;
		public string MasterAddress = "http://master.example:5000";
		UISprite _sprite;

		public enum Status
		{
			NoWifi,
			WifiFound,
			Connecting
		}

		/// <summary>
		/// Starts as WifiFound so that the first CheckConnection is a change and starts the
		/// blinking.
		/// </summary>
		Status _status = Status.WifiFound;
		TweenAlpha _tweener;
		public static WifiIcon Current = null;

		void Awake()
		{
			Current = this;
			NoWifiIcon.gameObject.SetActive(false);
			_sprite = GetComponent<UISprite>();
		}

		void Start()
		{
			CheckConnection();
		}

		public void CheckConnection()
		{
			WifiStatus = Status.Connecting;

			NetworkManager.Instance.RequestEntryPoint
			(
				MasterAddress,
				(rerr, entryUrl) =>
				{
					if (rerr != null)
					{
						WifiStatus = Status.NoWifi;
						return;
					}

					WifiStatus = Status.WifiFound;
				}
			);
		}

		void StopBlinking()
		{
			if (_tweener != null)
				_tweener.enabled = false;
		}

		public Status WifiStatus
		{
			get { return _status; }
			set
			{
				// Setting the same status again does nothing, so the visuals are not redone.
				if (_status != value)
				{
					_status = value;

					switch (value)
					{
						case Status.NoWifi:
							NoWifiIcon.gameObject.SetActive(true);
							StopBlinking();
							_sprite.alpha = 0.7f;
							break;
						case Status.WifiFound:
							NoWifiIcon.gameObject.SetActive(false);
							StopBlinking();
							_sprite.alpha = 0.7f;
							break;
						case Status.Connecting:
							NoWifiIcon.gameObject.SetActive(false);

							// The tween is built once (alpha 0.8 to 0.3 over 0.4 s, ping-pong),
							// then restarted on later connects rather than recreated.
							if (_tweener == null)
							{
								_tweener = TweenAlpha.Begin(gameObject, 0.4f, 0.3f);
								_tweener.from = 0.8f;
								_tweener.style = UITweener.Style.PingPong;
							}
							else
							{
								_tweener.enabled = true;
								_tweener.ResetToBeginning();
								_tweener.PlayForward();
							}
							break;
					}
				}
			}
		}
	}
}
