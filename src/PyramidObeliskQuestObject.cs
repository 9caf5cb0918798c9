/*
 * On activation, stops the obelisk effect at once and arms a timer; Update adds frame time and,
 * once Delay seconds pass, starts the black hole action on ActionTarget a single time.
 * Deactivation is ignored.
 */
using UnityEngine;

public class PyramidObeliskQuestObject : QuestObjects.QuestObject
{
	public fxObeliscController ObeliskController;
	public fx1BlackHole BlackHole;
	
	public string ActionTarget;
	public float Delay = 3.0f;
	private float delta = 0.0f;
	
	private bool active = false;

	public override void ActivateQuestObject(bool activate)
	{
		if(!activate) return;
		
		delta = 0.0f;
		active = true;
		ObeliskController.fxStopAction();
	}
	
	void Update()
	{
		if(!active) return;
	
		delta += Time.deltaTime;
		
		if(delta >= Delay)
		{
			BlackHole.startAction(ActionTarget);
			active = false;
		}
	}
}
