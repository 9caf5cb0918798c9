/*
 * Acts as a one-shot condition rather than a shown lesson, since its prepare, process and end do
 * nothing and it ends at once. It starts only if the current unit holds a trigger card in hand and
 * an equipped weapon with ammo can attack some target. The check runs once for each stretch in
 * which the base start condition holds, and each failure of the base condition rearms it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroVan;
using SelroVan.GameData;

public class TriggerTutorial : AbstractTutorial
{
	private bool _needRecheckStartTutorialCondition = true;

	#region AbstractTutorial implementation
	protected override bool NeedStartTutorial()
	{
		if (!base.NeedStartTutorial())
		{
			_needRecheckStartTutorialCondition = true;
			return false;
		}
			
		return CanAttackAndHasTriggerCard();
	}
	protected override void OnPrepare()
	{}
	protected override void OnProcess()
	{}
	protected override bool NeedEndTutorial()
	{
		return true;
	}
	protected override void OnEnd()
	{}
	#endregion


	private bool CanAttackAndHasTriggerCard()
	{
		// After one evaluation, later calls return false until the base condition fails again, so
		// a failed check is not repeated every frame.
		if (!_needRecheckStartTutorialCondition)
			return false;
		_needRecheckStartTutorialCondition = false;

		Unit unit = SingletonOneScene<GameLogic>.Instance().GetCurrentUnit();
		if (unit == null)
			return false;
		
		ServerUnit serverUnit = unit.GetServerUnit();
		bool hasTriggerCards = false;
		List<CardData> weaponCards = new List<CardData>();
		foreach (CardData card in serverUnit.GetHand())
		{
			hasTriggerCards |= card.isTrigger;
		}
		foreach (ServerUnit.EquipmentSlot eqipment in serverUnit.GetEquipment())
		{
			// Collects distinct weapon cards that have ammo; a card equipped in several slots is
			// added once.
			if (	eqipment.card != null &&
					eqipment.card.IsWeapon() &&
					eqipment.HasAmmo() &&
					!weaponCards.Contains(eqipment.card))
				weaponCards.Add(eqipment.card);
		}

		if (weaponCards.Count == 0 || !hasTriggerCards)
			return false;

		CardData weaponCard = null;
		ServerUnit targetUnit = null;
		// Both outputs must be set for the tutorial to start: a usable weapon and a target for it.
		CanAttackSomeone(weaponCards, false, out weaponCard, out targetUnit);

		return weaponCard != null && targetUnit != null;
	}
}
