/*
 * Fills the revive dialog with the cost on the left button, the rune count derived from account
 * cash and a hint picked by singleUse, then shows it and subscribes it to
 * HardwareButtonController; Close only hides it.
 */
using UnityEngine;

public class ReviveDialogUI : MonoBehaviour 
{
    public UILabel runesCountLabel;
    public UILabel reviveOfferLabel;
    public UILabel reviveHintLabel;
    public GameButtonUI leftButton;

	public void Show(bool singleUse)
    {
        int[] cost = OperationsCalculator.GetReviveCost();

        if (leftButton)
        {
            leftButton.SetText( Utils.CashToString( cost ), true);
        }

		if (runesCountLabel)
		{
			runesCountLabel.text = OperationsCalculator.GetReviveRunes(ServerRequest.account.cash).ToString();
		}

        if (reviveHintLabel)
        {
            LocalizationUtils.SetLabelText(reviveHintLabel, 
                singleUse ? "dialog_text_revive_hint_campaign" : "dialog_text_revive_hint_challenges");
        }

        UIUtils.SetActive(gameObject, true);
        SingletonCrossScene<HardwareButtonController>.Instance().Subscribe( gameObject );
    }

	public void Close()
    {
        UIUtils.SetActive(gameObject, false);
    }
}
