/*
 * Screen for picking mates and armor before a mission, or before a PvP search when the id is
 * PVP_MISSION_ID. UpdateSquad runs on activation, or from Setup while the screen is active. It
 * rebuilds _selectedMates from the account's saved mates and sets up each SelectMateUI. Selectors
 * report picks back through MateSelected, which keeps one mate from filling two slots. Armor
 * clicks either select the armor at once or go through the unlock flow. OnPlayClick checks the
 * squad, stores it in the account and starts the mission offline, online or through the PvP search
 * screen; all methods share _account, which is read from ServerRequest only in UpdateSquad.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class MissionConfigScreenUI : SwitchableScreen
{
    /// <summary>
    /// Mission id that stands for a PvP match: UpdateSquad then has no MissionData, and OnPlayClick
    /// goes to the PvP search screen.
    /// </summary>
    public const int PVP_MISSION_ID = -1;

    public SelectMateUI[] mateSelectors;
    public ArmorClassButtonUI[] armorButtons;
    public PvpSearchScreenUI pvpSearchScreen;

    public UILabel missionNameLabel;
    public UILabel armorLabel;

    private int _missionId;
    private AccountData _account;
    /// <summary>
    /// Mate chosen for each slot, None for an empty slot. After UpdateSquad its length is the
    /// mission's mate count; the empty starting array makes MateSelected ignore calls made before
    /// that.
    /// </summary>
    private AccountData.PlayerUnits[] _selectedMates = new AccountData.PlayerUnits[0];

    public void Setup(int missionId)
    {
        _missionId = missionId;
        // While the screen is hidden, the new id is only stored; OnActivated rebuilds the squad
        // when the screen is shown.
        if (IsActive())
        {
            UpdateSquad();
        }
    }

    protected override void Prepare()
    {
        base.Prepare();
        windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);
        windowFrame.SetRightButtonListener(gameObject, "OnPlayClick");
    }

    protected override void OnActivated()
    {
        UpdateSquad();
    }

    protected override void OnDeactivated()
    {
        foreach (SelectMateUI selector in mateSelectors)
        {
            selector.SetVisible(false);
        }
    }

    // SelectMateUI tells which mate the slot got: 0 is none, i is the i-th mate.
    public void MateSelected(int slotIndex, int mateIndex)
    {
        if (slotIndex < 0 || slotIndex >= _selectedMates.Length)
        {
            return;
        }

        // Index 0 and below map to None; any other index is cast straight to the PlayerUnits
        // value.
        AccountData.PlayerUnits mate = mateIndex > 0 ? (AccountData.PlayerUnits)mateIndex : AccountData.PlayerUnits.None;
        AccountData.PlayerUnits previous = _selectedMates[slotIndex];
        _selectedMates[slotIndex] = mate;

        // Every other selector gets the previous mate back and loses the new one. For example, if
        // slot 1 switches from mate 3 to mate 5, all other slots can pick 3 again and can no
        // longer pick 5.
        for (int i = 0; i < mateSelectors.Length && i < _selectedMates.Length; i++)
        {
            if (i == slotIndex)
            {
                continue;
            }
            if (previous != AccountData.PlayerUnits.None)
            {
                mateSelectors[i].SetMateSelectable((int)previous, true);
            }
            if (mate != AccountData.PlayerUnits.None)
            {
                mateSelectors[i].SetMateSelectable(mateIndex, false);
            }
        }
    }

    public void OnArmorClick(GameObject button)
    {
        // Only buttons that carry ArmorClassButtonUI count; other senders are ignored.
        ArmorClassButtonUI armorButton = button.GetComponent<ArmorClassButtonUI>();
        if (armorButton == null)
        {
            return;
        }

        AccountData.ArmorType armorType = armorButton.armorType;
        // A locked armor is not selected here. SelectArmor is passed to UnlockArmorUtil.Open,
        // along with the button's lock instance if the button has one.
        if (!_account.IsArmorUnlocked(armorType))
        {
            UnlockArmorUtil.Open(SelectArmor, armorType, armorButton.armorLock != null ? armorButton.armorLock.instance : null);
            return;
        }
        SelectArmor(armorType);
    }

    public void OnPlayClick()
    {
        List<AccountData.PlayerUnits> mates = new List<AccountData.PlayerUnits>();
        // Slots are checked in order, and empty slots are dropped. The first locked armor or
        // resting mate shows a popup and stops before anything is stored or saved.
        foreach (AccountData.PlayerUnits mate in _selectedMates)
        {
            if (mate == AccountData.PlayerUnits.None)
            {
                continue;
            }
            if (!_account.IsArmorUnlocked(AccountData.GetMateArmorType(mate)))
            {
                LobbyUI.ShowPopup("popup_mate_armor_locked", true);
                return;
            }
            if (_account.GetMateData(mate).timeWhenRested > GameUtils.CurrentTime())
            {
                LobbyUI.ShowPopup("popup_mate_is_resting", true);
                return;
            }
            mates.Add(mate);
        }

        // From here on the squad is kept in the account, so the next UpdateSquad starts from it.
        _account.selectedMates = mates.ToArray();

        // PvP saves the account and hands the squad and armor to the search screen; savedMissionId
        // is left unchanged.
        if (_missionId == PVP_MISSION_ID)
        {
            Utils.SaveAccount();
            pvpSearchScreen.Setup(mates, _account.selectedArmor);
            ActivateScreen(pvpSearchScreen);
            return;
        }

        _account.savedMissionId = _missionId;
        Utils.SaveAccount();
        ServerRequest.isPvp = false;
        // a new player's first mission is the tutorial
        ServerRequest.isTutorial = _missionId == GameParameters.tutorialMissionId && Utils.FindLastMission(_account) == _missionId;

        // Offline play loads the mission's scene directly from MissionsDB data instead of asking
        // the server to start the game.
        if (ServerRequest.isOfflinePlay)
        {
            ServerRequest.missionData = MissionsDB.Get(_missionId);
            SceneLoaderLogic.LoadScene(ServerRequest.missionData.sceneName);
        }
        else
        {
            ServerRequest.StartGame(_missionId, _account.selectedMates, _account.selectedArmor, false, null);
        }
    }

    private void SelectArmor(AccountData.ArmorType armorType)
    {
        _account.selectedArmor = armorType;
        Utils.SaveAccount();
        UpdateArmor();
    }

    private void UpdateSquad()
    {
        _account = ServerRequest.account;

        MissionData mission = _missionId == PVP_MISSION_ID ? null : MissionsDB.Get(_missionId);
        // With no MissionData (PvP), the mate count is whatever GetMissionMatesCount returns for
        // null.
        int matesCount = GameUtils.GetMissionMatesCount(mission);

        if (missionNameLabel != null)
        {
            missionNameLabel.text = mission != null ? LocalizationUtils.LocalizeText("mission_name_" + _missionId) : string.Empty;
        }

        _selectedMates = new AccountData.PlayerUnits[matesCount];
        for (int i = 0; i < _selectedMates.Length; i++)
        {
            _selectedMates[i] = AccountData.PlayerUnits.None;
        }
        int slot = 0;
        // Saved mates fill the slots in order. Values that aren't mates and duplicates are
        // skipped, and filling stops when the slots run out. For example, with two slots, saved A,
        // A, B, C gives A, B.
        foreach (AccountData.PlayerUnits mate in _account.selectedMates)
        {
            if (slot >= _selectedMates.Length)
            {
                break;
            }
            if (AccountData.IsMateType(mate) && System.Array.IndexOf(_selectedMates, mate) < 0)
            {
                _selectedMates[slot++] = mate;
            }
        }

        int forcedMateId = mission != null ? mission.forcedMateId : SelectMateUI.NO_FORCED_MATE;
        for (int i = 0; i < mateSelectors.Length; i++)
        {
            SelectMateUI selector = mateSelectors[i];
            // Selectors past the mission's mate count are set to MATE_FORBIDDEN and are never
            // prepared.
            if (i >= matesCount)
            {
                selector.SetForsedMate(SelectMateUI.MATE_FORBIDDEN);
                continue;
            }

            // the slot's mate is selected before the forced mate (if any) replaces it: the selector
            // arranges its buttons around the selected one
            selector.Prepare(this, i);
            int mateIndex = _selectedMates[i] == AccountData.PlayerUnits.None ? 0 : (int)_selectedMates[i];
            // A mate whose index has no button in this selector is left unselected there.
            if (mateIndex < selector.matesButtons.Length)
            {
                selector.SelectMate(mateIndex);
            }
            // Only the first slot gets the mission's forced mate; every other slot gets
            // NO_FORCED_MATE.
            selector.SetForsedMate(i == 0 ? forcedMateId : SelectMateUI.NO_FORCED_MATE);
        }
        // Replays every slot through MateSelected, so each selector disables the mates already
        // taken by other slots.
        for (int i = 0; i < _selectedMates.Length; i++)
        {
            MateSelected(i, (int)_selectedMates[i]);
        }

        UpdateArmor();
    }

    private void UpdateArmor()
    {
        for (int i = 0; i < armorButtons.Length; i++)
        {
            // Highlights only the button whose armor type matches the account's selected armor.
            armorButtons[i].SetHighlight(armorButtons[i].armorType == _account.selectedArmor);
        }
        if (armorLabel != null)
        {
            armorLabel.text = LocalizationUtils.LocalizeText("armor_type_" + (int)_account.selectedArmor);
        }
    }
}
