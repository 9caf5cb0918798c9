/*
 * Shows a hint about where a card can be used, but only when the base start checks pass and the
 * card from the use logic matches areaType: for AOE it must target all, for Melee it must carry a
 * melee weapon. The hint is message 0, and it ends once the unit controls hide or no use logic
 * remains.
 */
using UnityEngine;

public class CardUseAreaTutorial : AbstractTutorial
{
	public enum UseAreaType
	{
		AOE,
		Melee
	}

	public UseAreaType areaType;

	protected override bool NeedStartTutorial()
	{
		UseCardLogic useLogic = GetUseLogic();
		checkNoGameActions = false;

		if (!base.NeedStartTutorial() || (useLogic == null && !isPrepared))
		{
			return false;
		}

		SelroVan.GameData.CardData card = useLogic.GetCard();
		if (card == null)
		{
			return false;
		}

		if (areaType == UseAreaType.AOE)
		{
			if (card.targetsNum != SelroVan.GameData.CardData.TargetsNum.All)
			{
				return false;
			}
		}

		// A melee check fails on a card with no weapon as well as on one with a non-melee range.
		if (areaType == UseAreaType.Melee)
		{
			if (card.weapon == null || card.weapon.attackRange != SelroVan.GameData.WeaponData.AttackRange.Melee)
			{
				return false;
			}
		}

		return true;
	}

	protected override void OnPrepare()
	{
		ShowMessage(0);
	}

	protected override void OnProcess()
	{
	}

	protected override bool NeedEndTutorial()
	{
		return !_gameUI.unitControls.gameObject.activeSelf || GetUseLogic() == null;
	}

	protected override void OnEnd()
	{
	}
}
