/*
 * Hub screen whose two handlers switch to the armor or gene upgrade screen set in the inspector;
 * Prepare needs no setup.
 */
using UnityEngine;

public class UpgradesAndBonusesScreenUI : SwitchableScreen
{
    public SwitchableScreen armorUpgradeScreen;
    public SwitchableScreen geneUpgradeScreen;

    public void OnOpenArmorUpgrade()
    {
        ActivateScreen(armorUpgradeScreen);
    }

    public void OnOpenGeneUpgrade()
    {
        ActivateScreen(geneUpgradeScreen);
    }

    protected override void Prepare()
    {}
}
