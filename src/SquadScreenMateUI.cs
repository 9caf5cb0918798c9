/*
 * Shows one squad mate's name, level and rest countdown on the squad screen, and routes its
 * buttons into buying an instant end to the rest, unlocking the mate's armor or opening the
 * upgrade screen. Setup stores the owning screen and mate, fills the labels and wires the armor
 * lock; rest state is read from the account on each refresh. Paid actions run as a chain: the
 * click builds a price and a dialog, confirmation checks cash, and the last step changes the
 * account before calling the server.
 */
using UnityEngine;
using static SelroVan.GameData.AccountData;

public class SquadScreenMateUI : MonoBehaviour
{
    public UILabel mateNameLabel;
    public UILabel mateLevelLabel;
    public GameObject restTimePanel;
    public UILabel restTimeLabel;
	public UISprite restTimeIcon;
    public GameObject unlockPanel;
    public ObjectReference armorLock;
	
	private Mate _mate;
    private SquadScreenUI _squadScreen;
	
	public void Setup(SquadScreenUI squadScreen, Mate mate)
	{
		_squadScreen = squadScreen;
		_mate = mate;
		UpdateInfo();
        // The parameterless callback only hides the unlock panel; the armor-type overload below
        // handles the unlock-then-open flow.
        armorLock.instance.GetComponent<ArmorLockUI>().Setup(GetMateArmorType(mate), mate, delegate() { ArmorUnlocked(); });
    }

    private void ArmorUnlocked()
    {
        UIUtils.SetActive(unlockPanel, false);
    }
	
	public void UpdateInfo()
	{
		LocalizationUtils.LocalizeLabel(mateNameLabel, (int)_mate);
        UpdateMateLevel();
        UpdateRestTimer();
	}
    void Update()
    {
        UpdateRestTimer();
    }

    /// <summary>
    /// Also turns this component's Update on while the rest end time is in the future and off once
    /// it has passed, so per-frame polling runs only during rest; UpdateInfo can turn it back on.
    /// </summary>
    void UpdateRestTimer()
    {
        long time = GameUtils.CurrentTime();
        long endTime = ServerRequest.account.GetMateData(_mate).timeWhenRested;
        if (endTime > time)
        {
            UIUtils.SetActive(restTimePanel, true);
            UIUtils.UpdateTimeLabel(restTimeLabel, restTimeIcon, endTime - time);
            enabled = true;
        }
        else
        {
            UIUtils.SetActive(restTimePanel, false);
            enabled = false;
        }
    }

    void UpdateMateLevel()
    {
        LocalizationUtils.LocalizeLabelText(mateLevelLabel, ServerRequest.account.GetMateData(_mate).level);
	}

    public void OnFinishClick()
    {
        int mateLvl = ServerRequest.account.GetMateData(_mate).level;
        // The price is computed once here and captured, so the cash check and the server request
        // use the same amounts shown in the dialog.
        int[] price = OperationsCalculator.GetInstantRestPrice(mateLvl, ServerRequest.account.GetMateData(_mate).timeWhenRested);
        string priceStr = Utils.CashToString(price);
        string message = LocalizationUtils.LocalizeText("dialog_text_finish_mate_rest", priceStr);
        MessageBox.ShowMessage(false, message, null, null, priceStr, delegate() { OnFinishConfirmed(price); }, "button_cancel");
    }

    void OnFinishConfirmed(int[] price)
    {
        CreditsUtil.CheckEnoughCash(price, delegate() { PerformFinish(price); });
    }

    void PerformFinish(int[] price)
    {
        // Zeroing the end time makes the next UpdateRestTimer hide the panel.
        ServerRequest.account.GetMateData(_mate).timeWhenRested = 0;
        Utils.SaveAccount();
        MessageBox.HideMessage();
        ServerRequest.FinishMateRest(MateToPlayerUnit(_mate), price);
        AnalyticsHelper.Instance().OnPurchaseInstantMateRest(MateToPlayerUnit(_mate), price);
    }

    public void OnUnlockClick()
    {
        SelroVan.GameData.AccountData.ArmorType type = SelroVan.GameData.AccountData.GetMateArmorType(_mate);
        UnlockArmorUtil.Open((w) => ArmorUnlocked(w), type, armorLock.instance);
    }

    public void ArmorUnlocked(SelroVan.GameData.AccountData.ArmorType type)
    {
        SelroVan.GameData.AccountData.ArmorType armor = SelroVan.GameData.AccountData.GetMateArmorType(_mate);
        if (armor != type)
            return;
        // Reached after an unlock, this re-enters OnInfoClick, which opens the upgrades if the
        // armor now counts as unlocked.
        OnInfoClick();
    }

    public void OnInfoClick()
    {
        if (!ServerRequest.account.IsArmorUnlocked(SelroVan.GameData.AccountData.GetMateArmorType(_mate)))
        {
            OnUnlockClick();
            return;
        }

        _squadScreen.OnMateUpgradesClick(_mate);
    }
}
