/*
 * Shows one row of two alternative upgrades with a lock button, a level requirement and connector
 * art, and forwards slot and unlock clicks to a listener. The owning screen sets the listener and
 * calls SetUpgrades before SetLocked, because the lock view reads the first upgrade's slot data.
 * SetLocked and SetAvailable each store a flag and then redraw the connectors from both flags.
 */
using UnityEngine;
using SelroVan.GameData;

public class UpgradeContainerUI : MonoBehaviour
{
	public interface IListener
	{
		void OnSelectSlot(UpgradeContainerUI container, bool first);
		void OnUnlockSlot(UpgradeContainerUI container);
	}

	public ButtonReference slot1;
	public ButtonReference slot2;
	public GameObject slot1Connector;
	public GameObject slot2Connector;
    
	public GameObject lockButton;
	public GameObject connectorOn;
    public GameObject connectorOff;
	public GameObject glow;
	public GameObject levelLock;
	public UILabel labelLevelRequirement;
	
	private int _upgrade1;
	private int _upgrade2;

	private IListener _listener;

	private bool _isLocked = false;
	private bool _isAvailable = false;
	private bool _isInsufficientLevel = false;

	public void SetListener(IListener listener)
	{
		_listener = listener;
	}

	/// <summary>
	/// For a locked row the required level comes from the first upgrade's slot data: glow shows if
	/// the account already meets it and the level lock shows otherwise, and both slot connectors
	/// are hidden.
	/// </summary>
	public void SetLocked(bool locked)
	{
        if (locked)
        {
            // check lock for upgrade1
            UpgradeData upgrade1Data = UpgradesDB.Get(_upgrade1);

            UpgradeSlotData upgradeData = UpgradeSlotsDB.Get(upgrade1Data);
            AccountData currentAccount = ServerRequest.account;
            bool isSuitableLevel = currentAccount.IsSuitable(upgradeData, upgrade1Data.targetType);

            UIUtils.SetActive(glow, isSuitableLevel, updateChildren: false);
            UIUtils.SetActive(levelLock, !isSuitableLevel, updateChildren: false);
            labelLevelRequirement.text = upgradeData.level.ToString();


            UIUtils.SetActive(slot1Connector, false, updateChildren: false);
            UIUtils.SetActive(slot2Connector, false, updateChildren: false);
        }

        UIUtils.SetActive(lockButton, locked, updateChildren: false);
        UIUtils.SetActive(lockButton, locked, updateChildren: false);
        UIUtils.SetActive(connectorOn, locked, updateChildren: false);
		_isLocked = locked;
		UpdateConnector();
	}

	public void SetAvailable(bool isAvailable)
	{
		slot1.instance.SetEnabled(isAvailable);
		slot2.instance.SetEnabled(isAvailable);

		if (!isAvailable)
		{
			UIUtils.SetActive(slot1Connector, false, updateChildren: false);
			UIUtils.SetActive(slot2Connector, false, updateChildren: false);
		}

		_isAvailable = isAvailable;
		UpdateConnector();
	}

	/// <summary>
	/// The connector is on while the row is locked or available; connectorOff shows only when both
	/// are false.
	/// </summary>
	private void UpdateConnector()
	{
		bool isConnectorOn = _isLocked || _isAvailable;

		UIUtils.SetActive(connectorOn, isConnectorOn, updateChildren: false);
        UIUtils.SetActive(connectorOff, !isConnectorOn, updateChildren: false);
	}

	/// <summary>
	/// Any object other than slot2's GameObject counts as the first slot.
	/// </summary>
	public void OnSelectSlot(GameObject slot)
	{
		if (_listener != null)
			_listener.OnSelectSlot(this, slot != slot2.instance.gameObject);
	}

	public void OnUnlockClick()
	{
		if (_listener != null)
		{
			// A SquadUpgradeScreenUI listener gets its level-up handler instead of OnUnlockSlot.
			SquadUpgradeScreenUI squadUninScreen = _listener as SquadUpgradeScreenUI;
			if (squadUninScreen != null)
				squadUninScreen.OnLevelUpClick();
			else
				_listener.OnUnlockSlot(this);
		}
	}

	public void SetUpgrades(int upgradeId1, int upgradeId2)
	{
		_upgrade1 = upgradeId1;
		SetupUpgradeButton(slot1, UpgradesDB.Get(upgradeId1));

		_upgrade2 = upgradeId2;
		SetupUpgradeButton(slot2, UpgradesDB.Get(upgradeId2));
	}

	/// <summary>
	/// The slot's instance must be an UpgradeButtonUI, or the cast throws InvalidCastException.
	/// </summary>
	private void SetupUpgradeButton(ButtonReference slotButton, UpgradeData data)
	{
        UpgradeButtonUI buttonUI = (UpgradeButtonUI)slotButton.instance;
        buttonUI.SetImage(data.imageName);
	}

	public int GetUpgrade(bool isFirstSlot)
	{
		return isFirstSlot ? _upgrade1 : _upgrade2;
	}

	/// <summary>
	/// Highlights and connects each slot whose upgrade id is in the list and clears both for ids
	/// that are not, so one call reflects the full selection.
	/// </summary>
	public void UpdateSelection(System.Collections.Generic.List<int> selectedUpgrades)
	{
		bool first = selectedUpgrades.Contains(_upgrade1);
		bool second = selectedUpgrades.Contains(_upgrade2);

		slot1.instance.SetHighlight(first);
		slot2.instance.SetHighlight(second);

		UIUtils.SetActive(slot1Connector, first, updateChildren: false);
		UIUtils.SetActive(slot2Connector, second, updateChildren: false);
	}
}
