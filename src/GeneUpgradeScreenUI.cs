/*
 * Sets up the shared upgrade screen's frame with a back button and variant five, then targets hero
 * genetic upgrades.
 */
using UnityEngine;
using SelroVan.GameData;

public class GeneUpgradeScreenUI : UpgradeScreenUI
{
	protected override void Prepare()
	{
		windowFrame.SetLeftButtonListener2(gameObject, BACK_FUNCTION_NAME);
		windowFrame.SwitchToVariant5();
		base.Prepare();
	}

	protected override void OnActivated()
	{
		Setup(UpgradeData.TargetType.HeroGenetic);
	}
}
