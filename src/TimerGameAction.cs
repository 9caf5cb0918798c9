/*
 * Counts down a duration in seconds; a duration of zero or less ends on the first update.
 */
using UnityEngine;

public class TimerGameAction : AbstractGameAction
{
	private float _duration;

	public TimerGameAction(float duration)
	{
		_duration = duration;
	}

	protected override bool OnUpdate()
	{
		_duration -= Time.deltaTime;
		return _duration > 0;
	}
}
