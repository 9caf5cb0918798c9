/*
 * Makes this object the generic event handler, pins input to slotToEquip's slot and unhighlights
 * slotToDisable. The tutorial ends on the first click whose receiver is that slot, and both input
 * hooks are then cleared.
 */
using UnityEngine;

public class ChooseEquipSlotTutorial : AbstractTutorial
{
	public EquipSlotUI slotToEquip;
	public EquipSlotUI slotToDisable;

	private bool _equipSlotClicked;

	protected override void OnPrepare()
	{
		UICamera.genericEventHandler = gameObject;
		UICamera.fixedInputHandler = slotToEquip.normalSlot.root;

		slotToDisable.SetHighlight(false);

		ShowMessage(0);
	}

	protected override void OnProcess()
	{
	}

	protected override bool NeedEndTutorial()
	{
		return _equipSlotClicked;
	}

	protected override void OnEnd()
	{
		UICamera.genericEventHandler = null;
		UICamera.fixedInputHandler = null;
	}

	private void OnClick()
	{
		if (UICamera.lastObjectThatReceivedMessage == slotToEquip.normalSlot.root)
		{
			_equipSlotClicked = true;
		}
	}
}
