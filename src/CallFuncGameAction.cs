/*
 * Calls a delegate once, after an optional delay in seconds has run down.
 */
using UnityEngine;

public class CallFuncGameAction : AbstractGameAction
{
	private System.Action _function;
	private float _delay;

	public CallFuncGameAction(System.Action function, float delay = 0)
	{
		_function = function;
		_delay = delay;
	}

	protected override bool OnUpdate()
	{
		// With the default delay of zero, the first update already drops below zero, so the
		// delegate fires on the first frame.
		_delay -= Time.deltaTime;
		if (_delay > 0)
			return true;

		_function();
		return false;
	}
}
