/*
 * Upgrade screen for one squad mate: it shows the mate's 3D model on the characters camera's
 * layer, an upgrade table with card previews, the mate's health and a level-up purchase. Setup
 * switches the screen to a mate by fetching its model and passing its target to the base upgrade
 * screen. OnActivated and OnDeactivated toggle the camera, the decorations and the model together
 * with the screen. Leveling up runs from a confirm dialog through a cash check to PerformLevelUp,
 * which updates the account, applies the next level's upgrade, notifies the server and saves.
 */
using UnityEngine;
using static SelroVan.GameData.AccountData;

public class SquadUpgradeScreenUI : UpgradeScreenUI
{
    public GameObject charactersCamera;
    public GameObject backDecorations;

    public UILabel mateNameLabel;

    public GameObject cardsHolder;
    public CardUI firstCard;
    public CardUI secondCard;
    public UILabel cardsNumLabel;

    public GameObject upgradeStatsRoot;
    public UILabel currentHP;

    Mate _mate;
    GameObject _model;

    public UIScrollView UpgradeTableScrollView;

    /// <summary>
    /// Makes the card header and rotation settings apply once, on the first upgrade shown.
    /// </summary>
    private bool _firstCardSetup = true;

    public SelectMateUI matesSlot;
    public UISprite icon;

    protected override void Prepare()
    {
        windowFrame.SetLeftButtonListener2(gameObject, BACK_FUNCTION_NAME);
        windowFrame.SwitchToVariant5();
        base.Prepare();
        UIUtils.IncreaseWidgetDepth(firstCard.gameObject, 2);
        // The second card is pushed above the first by the first card's depth span plus 2, so it
        // draws above the whole first card.
        UIUtils.IncreaseWidgetDepth(secondCard.gameObject, 2 + UIUtils.GetDepthSize(firstCard.gameObject));
        firstCard.SetDimmed(true);
        if (matesSlot != null)
        {
            matesSlot.Prepare2(this, 0);
            matesSlot.SetMateSelectable(0, false);
        }
        // Starts on the first mate so that _mate and _model are set before any activation.
        Setup(Mate.Mate1);
    }

    protected override void OnActivated()
    {
        UIUtils.SetActive(charactersCamera, true);
        UIUtils.SetActive(backDecorations, true);
        SetCurrentModelVisible(true);
        UpdateLevelUpButton();
        UpgradeTableScrollView.ResetPosition();

        // Setup replaces _model with the current mate's model, so visibility is set again
        // afterwards for that model.
        Setup(_mate);
        SetCurrentModelVisible(true);
    }

    protected override void OnDeactivated()
    {
        base.OnDeactivated();
        UIUtils.SetActive(charactersCamera, false);
        UIUtils.SetActive(backDecorations, false);
        SetCurrentModelVisible(false);
    }

    public void Setup(Mate mate)
    {
        _mate = mate;
        int playerUnitDataId = _account.GetPlayerUnitDataId(MateToPlayerUnit(_mate));
        // The model is requested on the characters camera's layer, the same layer that is
        // reapplied after accessory changes.
        _model = CharactersModelsManager.Instance().GetModel(playerUnitDataId, charactersCamera.layer);
        base.Setup(MateToTarget(mate));
        SetupVisualUpgrades();

        LocalizationUtils.LocalizeLabel(mateNameLabel, (int)_mate);
        if (icon != null)
        {
            icon.atlas = matesSlot.GetAtlasRef(playerUnitDataId);
        }
        if (icon != null)
        {
            icon.spriteName = matesSlot.GetIconName(playerUnitDataId);
        }
        UpdateLevelUpButton();
    }

    public void SetCurrentModelVisible(bool isVisible)
    {
        UIUtils.SetActive(_model, isVisible);
    }

    protected override void OnSetUpgrade(int upgradeId)
    {
        base.OnSetUpgrade(upgradeId);
        if (_model == null)
        {
            Debug.LogWarning("Can't find model to set upgrade!");
            return;
        }

        SelroVan.GameData.UpgradeData upgradeData = SelroVan.GameData.UpgradesDB.Get(upgradeId);
        // A visualBonus of -1 means the upgrade has no accessory; otherwise the paired upgrade's
        // accessory is removed before the new one is equipped, and layers are reset so the added
        // parts render on the characters camera.
        if (upgradeData.visualBonus != -1)
        {
            UnitAccessories accessories = _model.GetComponent<UnitAccessories>();
            if (accessories != null)
            {
                SelroVan.GameData.UpgradeData oldUpgradeData = SelroVan.GameData.UpgradesDB.Get(SelroVan.GameData.UpgradesDB.GetPairedUpgrade(upgradeId));
                accessories.RemoveAccessory((UnitAccessories.Type)oldUpgradeData.visualBonus);
                accessories.EquipAccessory((UnitAccessories.Type)upgradeData.visualBonus);
                Utils.SetLayerRecursively(_model, charactersCamera.layer);
            }
        }
    }

    private void SetupVisualUpgrades()
    {
        if (_model == null)
        {
            Debug.LogWarning("Can't find model to setup upgrades!");
            return;
        }
        Utils.UpdateUnitsVisualUpgrades(_account, _model, _targetType);
        Utils.SetLayerRecursively(_model, charactersCamera.layer);
    }

    protected override void UpdateUpgradeInfo()
    {
        // A value of -1 means no upgrade is selected: the info widgets hide and the no-upgrade
        // panel shows.
        bool visible = _selectedUpgrade != -1;

        UIUtils.SetActive(infoHeader.gameObject, visible);
        UIUtils.SetActive(infoImage.gameObject, visible);
        UIUtils.SetActive(cardsHolder, visible);
        UIUtils.SetActive(infoWhenNoUpgrade, !visible);

        if (!visible)
            return;

        SelroVan.GameData.UpgradeData upgrade = SelroVan.GameData.UpgradesDB.Get(_selectedUpgrade);

        infoImage.spriteName = upgrade.imageName;

        // Squad upgrades are expected to add cards; any other bonus type is logged and the card
        // previews are left unchanged.
        if (upgrade.bonusType != SelroVan.GameData.UpgradeData.BonusTypes.AddCards)
        {
            Log.Error("Wrong upgrade bonus type for squad member");
            return;
        }
        int unitLevel = _account.GetLevelOf(_targetType);
        SelroVan.GameData.UpgradeSlotData slot = SelroVan.GameData.UpgradeSlotsDB.Get(upgrade);
        if (slot == null)
        {
            Log.Error("Can't find slot for upgrade: " + upgrade.id);
            return;
        }
        // The previewed card is derived from the slot level, the unit's current level and
        // upgrade.value.
        SelroVan.GameData.CardData card = GameUtils.GetUpgradeCardForUnit(slot.level, unitLevel, upgrade.value);
        if (card == null)
        {
            Log.Error("Can't find card: " + upgrade.value + " for upgrade: " + upgrade.id);
            return;
        }

        if (_firstCardSetup)
        {
            firstCard.SetUseBigHeader(false);
            secondCard.SetUseBigHeader(false);
            _firstCardSetup = false;
            secondCard.SetCanRotate(true);
        }

        // Both cards show the same card; only the second can rotate, and its rotation is reset for
        // each upgrade shown.
        firstCard.SetCard(card);
        secondCard.SetCard(card);
        secondCard.ResetRotation(false);
        cardsNumLabel.text = upgrade.value2.ToString();
    }

    public void OnLevelUpClick()
    {
        // A locked mate sends the click to the mate selector's unlock flow instead of pricing a
        // level-up; with no selector, nothing happens.
        if(!ServerRequest.account.IsMateUnlocked(_mate))
        {
            ArmorType type = GetMateArmorType(_mate);
            if (matesSlot != null)
            {
                matesSlot.OnUnlockClick();
            }
            return;
        }

        string priceStr = Utils.CashToString(OperationsCalculator.GetMateLevelUpPrice(_account, _mate));
        string message = LocalizationUtils.LocalizeText("dialog_text_confirm_mate_levelup", (int)_mate, priceStr);
        MessageBox.ShowMessage(false, message, null, null, priceStr, OnLevelUpConfirmed, "button_cancel");
    }

    void OnLevelUpConfirmed()
    {
        // The price is computed again at confirmation rather than reused from the dialog.
        CreditsUtil.CheckEnoughCash(OperationsCalculator.GetMateLevelUpPrice(_account, _mate), PerformLevelUp);
    }

    void PerformLevelUp()
    {
        // Analytics gets the target level (current + 1) before LevelUpMate changes the level.
        AnalyticsHelper.Instance().OnPurchaseMateLevelUp(ServerRequest.account, _mate, ServerRequest.account.GetMateData(_mate).level + 1);
        SelroVan.GameData.UpgradeData nextUpgrade = SelroVan.GameData.UpgradesDB.Get(_targetType, ServerRequest.account.GetMateData(_mate).level + 1);
        // An id of 0 means there is no upgrade for the next level; it is still passed to
        // LevelUpMate and the server, but AutomaticUpgradeApplied is skipped.
        int nextUpgradeId = nextUpgrade != null ? nextUpgrade.id : 0;
        AccountUtils.LevelUpMate(ServerRequest.account, _mate, nextUpgradeId);
        if (nextUpgradeId != 0)
        {
            AutomaticUpgradeApplied(nextUpgradeId);
        }
        UpdateLevelUpButton();
        ServerRequest.UpgradeMate(_mate, nextUpgradeId);
        Utils.SaveAccount();
    }

    void UpdateLevelUpButton()
    {
        PlayerUnits unit = MateToPlayerUnit(_mate);
        MateConfig mateData = _account.GetMateData(_mate);
        SelroVan.GameData.UnitData unitData = SelroVan.GameData.UnitsDB.Get(_account.GetPlayerUnitDataId(unit));
        // Health is derived from the unit's base health, the mate's level and two coefficients,
        // then written after a markup prefix.
        int hp = OperationsCalculator.GetUnitHealth(unitData.health, mateData.level, unitData.maxHealthCoeff1, unitData.maxHealthCoeff2);
        currentHP.text = "[AA903A]*[-]" + ("" + hp);

        if (matesSlot != null)
        {
            matesSlot.RefreshLevels();
        }
    }
}
