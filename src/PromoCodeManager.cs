/*
 * Handles promo codes: the dialog opens, the entered text is checked, and SubmitPromoCode hides
 * the dialog, shows progress and sends the request. The response handler either grants the reward,
 * saves the account and shows the rewards screen, or shows an error message. There is only one
 * stored _callback, so a second submit before a response replaces it.
 */
using System;
using SelroVan.Operations;

public class PromoCodeManager : SingletonOneScene<PromoCodeManager>
{
    [UnityEngine.SerializeField]
    private UIInput promoCodeInput;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject promoCodeDialog;
    [UnityEngine.SerializeField]
    private RewardsScreenUI rewardsScreen;

    private Action _callback;

    public void OnPromoCodeClick() {
        UIUtils.SetActive(promoCodeDialog, true);
        promoCodeInput.isSelected = true;
        // Registers the dialog with HardwareButtonController while it is open.
        HardwareButtonController.Instance().Subscribe(promoCodeDialog);
    }

    public void SubmitPromoCode(string promoCode, Action callback = null) {
        UIUtils.SetActive(promoCodeDialog, false);
        ProgressDialogUI.ShowProgress("label_status_connecting");
        UnityEngine.Debug.Log("PromoCode=" + promoCode);
        _callback = callback;
        ServerRequest.RedeemPromoCode(promoCode, OnRedeemPromoCodeResponse);
    }

    public void OnPromoCodeSubmitClick() {
        // The code is upper-cased before being checked and sent.
        string promoCode = promoCodeInput.label.text.ToUpperInvariant();
        string defaultValue = promoCodeInput.GetComponent<UILocalize>().key;
        
        // Rejects an empty code, one shorter than 8 characters, or one equal to the localized
        // placeholder that the label shows when nothing is typed.
        if (string.IsNullOrEmpty(promoCode) || promoCode.Length < 8 || promoCode.Equals(Localization.Get(defaultValue)))
        {
            // show invalid promo code error
            MessageBox.ShowMessage("dialog_text_invalid_promo_code", "button_ok");
            return;
        }
        
        SubmitPromoCode(promoCode);
        // The field is cleared only after a valid code has been sent.
        promoCodeInput.value = string.Empty;
    }

    public void OnCancelPromoCodeClick() {
        UIUtils.SetActive(promoCodeDialog, false);
    }
    
    public void OnRedeemPromoCodeResponse(AbstractResponse response)
    {
        // The callback runs first, on both success and failure.
        if (_callback != null) {
            _callback();
        }
        ProgressDialogUI.Hide();
        
        // The cast assumes this handler only receives redeem responses.
        RedeemPromoCodeResponse redeemPromoCodeResponse = (RedeemPromoCodeResponse)response;

        if (!redeemPromoCodeResponse.isValid)
        {
            if (redeemPromoCodeResponse.redeemError == RedeemPromoCodeResponse.RedeemError.CodeAlreadyUsed)
            {
                MessageBox.ShowMessage("dialog_text_promo_code_used", "button_ok");
            }
            else
            {
                MessageBox.ShowMessage("dialog_text_invalid_promo_code", "button_ok");
            }
            return;
        }
        
        // The reward is applied to the cached account and saved before the rewards screen shows
        // it.
        AccountUtils.GrantReward(ServerRequest.account, redeemPromoCodeResponse.reward);
        Utils.SaveAccount();

        rewardsScreen.Show(redeemPromoCodeResponse.reward);
    }

    public void CloseRewardsScreen()
    {
        rewardsScreen.Close();
    }
}
