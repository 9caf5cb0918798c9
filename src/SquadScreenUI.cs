/*
 * Lists the squad mates by binding each slot in mateInterfaces to the Mate at its index, refreshes
 * them on activation, and switches to the upgrade screen for a chosen mate.
 */
using UnityEngine;
using static SelroVan.GameData.AccountData;

public class SquadScreenUI : SwitchableScreen
{
    public SquadScreenMateUI[] mateInterfaces;
    public SquadUpgradeScreenUI upgradeScreen;

    protected override void Prepare()
    {
        windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);

        windowFrame.SetHexBorderVisible(false);

        for (int i = 0; i < mateInterfaces.Length; i++)
        {
            // The array order must follow the Mate order.
            mateInterfaces[i].Setup(this, (Mate)i);
        }
    }

    protected override void OnActivated()
    {
        for (int i = 0; i < mateInterfaces.Length; i++)
        {
            mateInterfaces[i].UpdateInfo();
        }
    }

    public void OnMateUpgradesClick(Mate mate)
    {
        upgradeScreen.Setup(mate);
        ActivateScreen(upgradeScreen);
    }
}
