/*
 * Base for screens where the player picks one of two upgrades in each of several rows for a target
 * type and unlocks rows with cash. Setup loads the id pairs for each row and records which ones
 * the account already selected, and UpdateSlots opens rows in order up to the first locked one.
 * Picks live in _selectedUpgrades, and SaveIfRequired writes them to the account and server on
 * deactivation or on the next Setup. Unlocking runs OnUnlockSlot, the checks in UnlockUpgradeSlot,
 * a message box, a cash check and then PerformUnlockSlot, while subclasses hook in through
 * OnSetUpgrade, OnSlotUnlocked and UpdateUpgradeInfo.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelroVan.GameData;

public abstract class UpgradeScreenUI : SwitchableScreen, UpgradeContainerUI.IListener
{
    public UpgradeContainerUI[] upgradeSlots;
    public UISprite infoImage;
    public UILabel infoHeader;
    public UILabel infoText;
    public GameObject infoWhenNoUpgrade;
    public UILabel unitLevelLabel;

    protected AccountData _account;
    protected UpgradeData.TargetType _targetType;

    /// <summary>
    /// Index into upgradeSlots of the row last acted on, -1 when none; _selectedUpgrade holds the
    /// matching upgrade id and is also -1 when none.
    /// </summary>
    protected int _selectedSlot = -1;
	protected int _selectedUpgrade = -1;
	/// <summary>
	/// Upgrade ids picked on this screen, including ones the account already had; SaveIfRequired
	/// compares them with the account to find new picks.
	/// </summary>
	private List<int> _selectedUpgrades = new List<int>();

    /// <summary>
    /// _account is fetched here and used by Setup and every handler, so they depend on Prepare
    /// having run.
    /// </summary>
    protected override void Prepare()
    {
        _account = SingletonOneScene<LobbyLogic>.Instance().GetUserAccount();

        foreach (UpgradeContainerUI slot in upgradeSlots)
        {
            slot.SetListener(this);
        }
    }

    protected override void OnDeactivated()
    {
        SaveIfRequired();
    }

    public void OnUnlockSlot(UpgradeContainerUI container)
    {
        // A row is identified by its first upgrade id for unlock checks, and a row that is already
        // unlocked does nothing.
        _selectedSlot = System.Array.IndexOf(upgradeSlots, container);

        _selectedUpgrade = container.GetUpgrade(true);
        if (_account.IsUpgradeSlotUnlocked(_selectedUpgrade)) return;

        UnlockUpgradeSlot();
    }

    /// <summary>
    /// A locked upgrade only shows its info. Otherwise the sibling in the same row is swapped out:
    /// with a row of 11 and 12 and picks [11], choosing the second removes 11 and adds 12, giving
    /// [12]. Only this row is redrawn.
    /// </summary>
    public void OnSelectSlot(UpgradeContainerUI container, bool first)
    {
        if (_account == null || container == null || !upgradeSlots.Contains(container)) return;

        _selectedSlot = System.Array.IndexOf(upgradeSlots, container);

        _selectedUpgrade = container.GetUpgrade(first);
        if (!_account.IsUpgradeSlotUnlocked(_selectedUpgrade))
        {
            UpdateUpgradeInfo();
            return;
        }

        _selectedUpgrades.Remove(container.GetUpgrade(!first));
        if (!_selectedUpgrades.Contains(_selectedUpgrade)) _selectedUpgrades.Add(_selectedUpgrade);
        upgradeSlots[_selectedSlot].UpdateSelection(_selectedUpgrades);
        UpgradeSelected();
    }

    private void UnlockUpgradeSlot()
    {
        UpgradeSlotData slotData = UpgradeSlotsDB.Get(UpgradesDB.Get(_selectedUpgrade));
        // The checks run in order: the upgrade data exists, the account level fits, the row isn't
        // already unlocked, and the previous row by index is unlocked; each failure logs or shows
        // a popup and stops.
        if (_selectedUpgrade == -1 || slotData == null)
        {
            Debug.LogError("Missing upgrade");
            return;
        }

        // left account level is too low
        if (!_account.IsSuitable(slotData, _targetType))
        {
            Debug.Log("Account is not suitable: targetType=" + _targetType + ", level=" + _account.GetLevelOf(_targetType) + ", requiredLevel=" + slotData.level);

            string text = LocalizationUtils.LocalizeText("dialog_text_low_level", slotData.level);
            LobbyUI.ShowPopup(text, true);

            return;
        }

        if (_account.IsUpgradeSlotUnlocked(_selectedUpgrade))
        {
            Debug.LogError("Already unlocked");
            return;
        }

        // Row 0 has no predecessor; for row 2, the first upgrade of row 1 must be unlocked.
        if (_selectedSlot > 0 
            && !_account.IsUpgradeSlotUnlocked(upgradeSlots[_selectedSlot - 1].GetUpgrade(true)))
        {
            LobbyUI.ShowPopup("dialog_text_previous_slot_locked", true);
            return;
        }

        int[] requirement = OperationsCalculator.GetUpgradeSlotCost(slotData);
        
        string costStr = Utils.CashToString(requirement);
        string text2 = LocalizationUtils.LocalizeText("dialog_text_offer_unlock_slot", costStr);

        // The formatted cost appears both in the text and as the confirm button label; confirming
        // calls OnUnlockSlotConfirm.
        MessageBox.ShowMessage(false, text2, null, null,
                        costStr, OnUnlockSlotConfirm,
                        "button_back", null);
    }

    protected virtual void UpdateUpgradeInfo()
    {
        bool hasUpgrade = _selectedUpgrade != -1;

        UIUtils.SetActive(infoHeader.gameObject, hasUpgrade, updateChildren: false);
        UIUtils.SetActive(infoImage.gameObject, hasUpgrade, updateChildren: false);
        UIUtils.SetActive(infoText.gameObject, hasUpgrade, updateChildren: false);
        UIUtils.SetActive(infoWhenNoUpgrade, !hasUpgrade, updateChildren: false);

        if (!hasUpgrade) return;
        
        UpgradeData upgradeData = UpgradesDB.Get(_selectedUpgrade);

        infoImage.spriteName = upgradeData.imageName;

        LocalizationUtils.LocalizeLabel(infoHeader, _selectedUpgrade);

        CardData cardData = null;

        // For these two bonus types the value is a buff id, and the buff's card supplies the
        // description through LocalizeCardData; otherwise the upgrade id's own text is used.
        if (upgradeData.bonusType == UpgradeData.BonusTypes.AddBuff
            || upgradeData.bonusType == UpgradeData.BonusTypes.AddHeroBuffOnMates)
        {
            BuffData buff = BuffsDB.Get(upgradeData.value);
            cardData = CardsDB.Get(buff.cardId);
        }

        if (cardData == null)
        {
            LocalizationUtils.LocalizeLabel(infoText, _selectedUpgrade);
        }
        else
        {
            LocalizationUtils.LocalizeCardData(infoText, cardData, _selectedUpgrade);
        }
    }

    private void UpgradeSelected()
    {
        UpdateUpgradeInfo();
        OnSetUpgrade(_selectedUpgrade);
    }

    private void OnUnlockSlotConfirm()
    {
        // The cost is recomputed from _selectedUpgrade, so the selection must not change while the
        // dialog is open.
        UpgradeSlotData slotData = UpgradeSlotsDB.Get(UpgradesDB.Get(_selectedUpgrade));
        int[] requirement = OperationsCalculator.GetUpgradeSlotCost(slotData);

        CreditsUtil.CheckEnoughCash(requirement, PerformUnlockSlot);
    }

    /// <summary>
    /// The steps run in this order: analytics, server request, local unlock and save, close the
    /// dialog, then pick the unlocked upgrade automatically and let the subclass react.
    /// </summary>
    private void PerformUnlockSlot()
    {
		SingletonCrossScene<AnalyticsHelper>.Instance().OnUnlcokHeroUpgrade(_account, _targetType, _selectedSlot);
        ServerRequest.UnlockUpgradeSlot(_selectedSlot, _targetType, _selectedUpgrade);
        AccountUtils.UnlockUpgradeSlot(_account, _targetType, _selectedSlot, _selectedUpgrade);
		Utils.SaveAccount();

        MessageBox.HideMessage();

        AutomaticUpgradeApplied(_selectedUpgrade);

        OnSlotUnlocked();
    }

	protected virtual void OnSlotUnlocked() { }

    /// <summary>
    /// Adds the id without removing its sibling, then redraws every row and the info panel.
    /// </summary>
    protected void AutomaticUpgradeApplied(int upgradeId)
    {
        _selectedUpgrade = upgradeId;
        _selectedUpgrades.Add(upgradeId);

        UpdateSlots();
        UpgradeSelected();
    }

    protected void Setup(UpgradeData.TargetType targetType)
    {
        // Saves the previous target's pending picks before the list is cleared below; reversing
        // these steps would drop them.
        SaveIfRequired();

        _selectedSlot = -1;
        _selectedUpgrade = -1;
        _selectedUpgrades.Clear();
        UpdateUpgradeInfo();

        _targetType = targetType;
        Dictionary<int, List<int>> upgrades = Utils.FindAllUpgrades(targetType);

        for (int slot = 0; slot < upgradeSlots.Length; ++slot)
        {
            UpgradeContainerUI container = upgradeSlots[slot];
            if (!upgrades.ContainsKey(slot))
            {
                container.gameObject.SetActive(false);
                Debug.LogError("No upgrades for slot " + slot);
                continue;
            }

            container.gameObject.SetActive(true);

            // This limit applies to every target type: with maxMateLevelAvailable at 3, only rows
            // 0 to 2 stay visible.
            if (slot >= GameParameters.maxMateLevelAvailable)
            {
                container.gameObject.SetActive(false);
                Log.Debug("maxMateLevelAvailable " + slot);
                continue;
            }


            List<int> slotData = upgrades[slot];
            // A row needs exactly two ids; otherwise it stays visible but SetUpgrades is skipped
            // for it.
            if (slotData.Count != 2)
            {
                Debug.LogError("Upgrade slot " + slot + " has " + slotData.Count + " upgrades!");
                continue;
            }
            // first wave update selected
            if (_account.IsUpgradeSelected(slotData[0]))
            {
                _selectedUpgrades.Add(slotData[0]);
            }
            if (_account.IsUpgradeSelected(slotData[1]))
            {
                _selectedUpgrades.Add(slotData[1]);
            }
            
            container.SetUpgrades(slotData[0], slotData[1]);
        }

        UpdateSlots();
    }

    private void UpdateSlots()
    {
        int currentLevel = _account.GetLevelOf(_targetType);
        string levelStr = "label_unit_level";
        // The max label is used when a mate-type target (enum value at or above MatesMax) has
        // reached maxMateLevelAvailable, or when any target has reached its own max level.
        if (((int)_targetType >= (int)UpgradeData.TargetType.MatesMax && currentLevel >= GameParameters.maxMateLevelAvailable)
            || currentLevel >= _account.GetMaxLevelOf(_targetType))
        {
            levelStr = "label_upgrades_screen_unit_level_max";
        }
        unitLevelLabel.text = LocalizationUtils.LocalizeText(levelStr, currentLevel);


        // Rows open in order. Every unlocked row before the first locked one is selectable, and
        // the first locked row shows its lock button with its buttons disabled. All rows after it
        // are neither locked nor available, which leaves connectorOff showing: with rows 0 and 1
        // unlocked and rows 2 and 3 locked, row 3 is greyed out without a lock button.
        bool nonAvailableSlotFound = false;

        for (int i = 0; i < upgradeSlots.Length; ++i)
        {
            UpgradeContainerUI slot = upgradeSlots[i];
            // Rows hidden by Setup are skipped and do not stop the chain.
            if (!slot.gameObject.activeSelf) continue;

            if (nonAvailableSlotFound)
            {
                slot.SetLocked(false);
                slot.SetAvailable(false);

                continue;
            }

            slot.SetAvailable(true);

            bool isSlotLocked = !_account.IsUpgradeSlotUnlocked(slot.GetUpgrade(true));
            slot.SetLocked(isSlotLocked);

            if (isSlotLocked)
            {
                nonAvailableSlotFound = true;
                slot.SetAvailable(false);
            }
            else
            {
                slot.UpdateSelection(_selectedUpgrades);
            }
        }
    }

	/// <summary>
	/// Only ids the account hasn't selected yet count as new. With the account holding 11 and 21
	/// and picks [12, 21], new is [12]; the account gets [12, 21] and is saved, and the server gets
	/// only [12]. With no new ids nothing is written.
	/// </summary>
	private void SaveIfRequired()
    {
		List<int> newUpgrades = new List<int>();
        foreach (int upgrade in _selectedUpgrades)
        {
            if (_account.IsUpgradeSelected(upgrade)) continue;
            newUpgrades.Add(upgrade);
        }

        if (newUpgrades.Count == 0) return;

        AccountUtils.ApplyUpgrades(_account, _selectedUpgrades.ToArray());
        Utils.SaveAccount();

        ServerRequest.ApplyUpgrades(newUpgrades.ToArray());
    }

    public override void OnBackClick()
    {
        CloseScreen();
    }

    /// <summary>
    /// Called with the picked id after the info panel updates on each pick.
    /// </summary>
    protected virtual void OnSetUpgrade(int upgradeId)
    {}
}
