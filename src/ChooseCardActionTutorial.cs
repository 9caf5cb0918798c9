/*
 * Pins input to the move, use or equip button chosen by actionType and shows message 0. It
 * releases the pin once the enlarged card container closes.
 */
using UnityEngine;

public class ChooseCardActionTutorial : AbstractTutorial
{
	public enum ActionType
	{
		Move,
		Use,
		Equip
	}

	public ActionType actionType;

	protected override void OnPrepare()
	{
		GameObject target = _gameUI.moveButton;
		switch (actionType)
		{
			case ActionType.Use:
				target = _gameUI.useButton;
				break;
			case ActionType.Equip:
				target = _gameUI.equipButton;
				break;
			// Move keeps the moveButton assigned above.
			default:
				break;
		}

		UICamera.fixedInputHandler = target;

		ShowMessage(0);
	}

	protected override void OnProcess()
	{
	}

	protected override bool NeedEndTutorial()
	{
		return !_gameUI.bigCardContainer.activeSelf;
	}

	protected override void OnEnd()
	{
		UICamera.fixedInputHandler = null;
	}
}
