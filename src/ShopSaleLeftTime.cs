/*
 * Shows how long a shop sale lasts and counts down every frame. It is visible only while the end
 * day is later than the current server day, and it displays just the largest nonzero unit of time
 * left.
 */
using UnityEngine;

public class ShopSaleLeftTime : MonoBehaviour
{
	public UILabel leftTimeCounter;
	public UILabel leftTimeLabel;
	private int _targetDay;

	public void SetSaleEndDay( int day )
	{
		_targetDay = day;
		UIUtils.SetActive( gameObject, _targetDay > GameUtils.CurrentServerDay() );
	}

	public void Update()
	{
		// Whole days after today plus the time until the next day. An end three days away with 5
		// hours left today gives 2 days 5 hours, shown as 2 days.
		long time = 86400000L * ( _targetDay - GameUtils.CurrentServerDay() - 1 );
		leftTimeCounter.text = _getLeftTimeLabel( time + ( GameUtils.TimeTillNextDay() ) );
	}

	private string _getLeftTimeLabel( long time )
	{
		// Milliseconds become seconds, and each unit is truncated, so 5 h 30 min reads as 5 hours.
		time = time / 1000;

		long days_left = time / 3600 / 24;
		if ( days_left > 0 )
		{
			return days_left + LocalizationUtils.LocalizeText( "sale_days_left" );
		}
		time = time - days_left * 3600 * 24;

		long hours_left = time / 3600;
		if ( hours_left > 0 )
		{
			return hours_left + LocalizationUtils.LocalizeText( "sale_hours_left" );
		}
		time = time - hours_left * 3600;

		long minutes_left = time / 60;
		if ( minutes_left > 0 )
		{
			return minutes_left + LocalizationUtils.LocalizeText( "sale_minutes_left" );
		}
		time = time - minutes_left * 60;

		return time + LocalizationUtils.LocalizeText( "sale_seconds_left" );
	}
}
