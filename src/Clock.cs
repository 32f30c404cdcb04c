/*
 * Counts a turn timer down by one per Tick and shows it as a filled sector, a rotating arrow and a
 * number. Awake finds the three child widgets and starts at 10. When the count drops below zero it
 * wraps back to the full duration.
 */
using UnityEngine;
using Universal.Common;

public class Clock : MonoBehaviour 
{
	int _duration;
	float _timeLeft = -1f; 
	
	UISprite _sector;
	Transform _minArrow;
	UILabel _text;
	
	// Use this for initialization
	void Awake () 
	{
		_minArrow = transform.SeekChild("Arrow1");
		_sector = transform.SeekChild("Fill").GetComponent<UISprite>();
		_text = transform.SeekChild("Text").GetComponent<UILabel>();
		
		Duration = 10;
	}
	
	
	
	public int Duration
	{
		get
		{
			return _duration;
		}
		set
		{
			_duration = value;
			_text.text = _duration.ToString();
			_timeLeft = _duration;
		}
	}
	
	public void Tick()
	{
		--_timeLeft;
		if(_timeLeft >= 0f)
		{
			SetTimeLeft(_timeLeft);
		}
		else
		{
			_timeLeft = _duration;
			SetTimeLeft(_timeLeft);
		}
	}
	
	private void SetTimeLeft(float time)
	{
		// Example: duration 10 and time 7 give a fill of 0.7 and an arrow at 252 degrees.
		var percentage = time / _duration;
					
		_sector.fillAmount = percentage;
		_minArrow.transform.rotation = Quaternion.Euler(0, 0, percentage * 360);
		
		_text.text = ((int)time).ToString(); 
		
				
		if(time <= 5.0f)
		{
			_text.color = Color.red;
		}
		else
		{
			_text.color = Color.white;
		}
	}
	
	public void Reset()
	{
		Duration = Duration;
		SetTimeLeft(Duration); 
	}
}
