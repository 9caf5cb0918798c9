/*
 * Hero armor upgrade screen that switches between armor classes and shows the hero model for the
 * chosen class in a separate character camera. It keeps the model's accessories and the info
 * labels in step with upgrades. Setup is the central path: locked armor opens the unlock flow
 * instead, and that flow's callback re-runs Setup. Unlocked armor hides the old model, stores the
 * new index, loads the base screen data and redraws. _selectedTargetType serves both as the
 * armorButtons index and as the armor type, through direct enum casts.
 */
using System;

using UnityEngine;

using SelroVan.GameData;
using AccountData = SelroVan.GameData.AccountData;
using UpgradeData = SelroVan.GameData.UpgradeData;

public class ArmorUpgradeScreenUI : UpgradeScreenUI
{
	public ArmorClassButtonUI[] armorButtons;

	public GameObject charactersCamera;

	public GameObject backDecorations;

	public UILabel heroNameLabel;

	public UILabel SkullLabel;

	private GameObject _model;

	public UIScrollView UpgradeTableScrollView;

	public UILabel currentHP;

	private int _selectedTargetType = -1;

	protected override void Prepare()
	{
		windowFrame.SetLeftButtonListener2(gameObject, BACK_FUNCTION_NAME);
		windowFrame.SwitchToVariant5();

		base.Prepare();

		// Each button's lock overlay receives its armor type. The loop expects armorButtons to
		// hold at least ARMORS_COUNT entries.
		for (int i = 0; i < AccountData.ARMORS_COUNT; ++i)
		{
			armorButtons[i].armorLock.instance.GetComponent<ArmorLockUI>().Setup((AccountData.ArmorType)i);
		}
	}

	protected override void OnActivated()
	{
		UIUtils.SetActive(charactersCamera, true, false);
		UIUtils.SetActive(backDecorations, true, false);
		// This shows the previously selected model, if any, before the forced Setup below selects
		// power armor again.
		SetCurrentModelVisible(true);
		Setup(UpgradeData.TargetType.HeroPowerArmor, true);
		UpdateArmorMarkers();
		UpgradeTableScrollView.ResetPosition();
		UpdateInfo();
	}

	protected override void OnDeactivated()
	{
		base.OnDeactivated();

		UIUtils.SetActive(charactersCamera, false, false);
		UIUtils.SetActive(backDecorations, false, false);
		SetCurrentModelVisible(false);
	}

	private void OnPowerArmor()
	{
		Setup(UpgradeData.TargetType.HeroPowerArmor, false);
	}

	private void OnScout()
	{
		Setup(UpgradeData.TargetType.HeroScout, false);
	}

	private void OnTerminator()
	{
		Setup(UpgradeData.TargetType.HeroTerminator, false);
	}

	private void Setup(UpgradeData.TargetType type, bool forceSetup)
	{
		//Avoid restart animation for child objects
		if (_selectedTargetType == (int)type && forceSetup == false)
			return;

		AccountData.ArmorType armorType = (AccountData.ArmorType)type;
		if (_account.IsArmorUnlocked(armorType) == false)
		{
			UnlockArmorUtil.Open(ArmorUnlocked, armorType, armorButtons[(int)armorType].armorLock.instance);
			return;
		}

		// The old selection is hidden and unhighlighted before _selectedTargetType changes,
		// because SetCurrentModelVisible acts on the current index.
		SetCurrentModelVisible(false);
		_selectedTargetType = (int)type;
		Setup(type);
		SetCurrentModelVisible(true);
		SetupVisualUpgrades();
		UpdateInfo();
	}

	private void SetCurrentModelVisible(bool isVisible)
	{
		// There is nothing to show before the first selection (-1) or before an account is set.
		if (_selectedTargetType == -1 || _account == null)
		{
			return;
		}

		armorButtons[_selectedTargetType].SetHighlight(isVisible);
		// Showing or hiding also writes the choice into the account's selectedArmor.
		_account.selectedArmor = (AccountData.ArmorType)_selectedTargetType;

		// The model is fetched by the hero's unit data id on the character camera's layer, so that
		// camera can render it.
		_model = SingletonOneScene<CharactersModelsManager>.Instance()
			.GetModel(_account.GetPlayerUnitDataId(AccountData.PlayerUnits.Hero), charactersCamera.layer, -1, true);

		UIUtils.SetActive(_model, isVisible, false);
	}

	private void ArmorUnlocked(AccountData.ArmorType armorType)
	{
		UpdateArmorMarkers();
		Setup((UpgradeData.TargetType)armorType, false);
	}

	protected override void OnSlotUnlocked()
	{
		base.OnSlotUnlocked();
		UpdateArmorMarkers();
	}

	protected override void OnSetUpgrade(int upgradeId)
	{
		base.OnSetUpgrade(upgradeId);

		if (_model == null)
		{
			Debug.LogWarning("Can't find model to set upgrade!");
			return;
		}

		UpgradeData upgrade = UpgradesDB.Get(upgradeId);

		// A visualBonus of -1 marks an upgrade with no accessory. Otherwise the paired upgrade's
		// accessory is removed before this one is equipped, which swaps the two on the model.
		if (upgrade.visualBonus != -1)
		{
			UnitAccessories accessories = _model.GetComponent<UnitAccessories>();

			if (accessories != null)
			{
				UpgradeData pairedUpgrade = UpgradesDB.Get(UpgradesDB.GetPairedUpgrade(upgradeId));

				accessories.RemoveAccessory((UnitAccessories.Type)pairedUpgrade.visualBonus);
				accessories.EquipAccessory((UnitAccessories.Type)upgrade.visualBonus);

				// Newly equipped accessory objects are moved onto the character camera layer as
				// well.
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

		Utils.UpdateUnitsVisualUpgrades(_account, _model, (UpgradeData.TargetType)_selectedTargetType);
		Utils.SetLayerRecursively(_model, charactersCamera.layer);
	}

	private void UpdateArmorMarkers()
	{
		for (int i = 0; i < AccountData.ARMORS_COUNT; ++i)
		{
			bool armorUnlocked = ServerRequest.account.IsArmorUnlocked((AccountData.ArmorType)i);
			// The marker appears only for unlocked armor that has free upgrade slots.
			armorButtons[i].SetMarkerVisible(armorUnlocked && _account.HasAvailableUpgradeSlots((UpgradeData.TargetType)i));
		}
	}

	private void UpdateInfo()
	{
		int level = _account.GetLevelOf(_targetType);
		UnitData unitData = UnitsDB.Get(_account.GetPlayerUnitDataId(AccountData.PlayerUnits.Hero));

		// HP comes from base health, current level and two health coefficients, shown after a
		// coloured marker written in NGUI markup.
		currentHP.text = "[AA903A]*[-]" + OperationsCalculator.GetUnitHealth(unitData.health, level, unitData.maxHealthCoeff1, unitData.maxHealthCoeff2);

		// The localization key is built from the index, for example armor_type_1 for index 1.
		heroNameLabel.text = LocalizationUtils.LocalizeText(string.Format("armor_type_{0}", _selectedTargetType));
		if (SkullLabel != null)
		{
			int xp = _account.heroExperience;

			int xpToNextLevel = OperationsCalculator.GetHeroXpToNextLevel(level);

			SkullLabel.text = string.Format("{0}/{1}", xp, xpToNextLevel);
		}
	}

	private void SetXpSkullVisible(GameObject skull, bool visible)
	{
		if (skull == null)
		{
			return;
		}

		Transform skullTransform = skull.transform.FindChild("Skull");

		if (skullTransform != null && skullTransform.gameObject.activeSelf != visible)
		{
			UIUtils.SetActive(skullTransform.gameObject, visible, false);
			if (visible)
			{
				UIUtils.PlayTweens(skullTransform.gameObject, true, true);
			}
		}
	}
}
