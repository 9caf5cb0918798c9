/*
 * Shows the mission map as a scroll view of chapters and opens the mission info and mission config
 * screens from it. Prepare wires the frame buttons and the scroll-finish callbacks, then hides
 * every chapter. OnActivated reads the account and enables chapter buttons up to the last chapter
 * reached. On first opening it also queues that chapter as the scroll target. When a scroll stops,
 * DragFinished picks a chapter button, and ActivateChapter swaps which chapter is shown,
 * configuring its main mission buttons and placing bonus missions into slots whose positions
 * persist in PlayerPrefs. _currentChapterIndex is the shared state that tells the methods whether
 * a chapter is already shown.
 */
using SelroVan.GameData;

using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class MissionsMapScreenUI : SwitchableScreen {
    private const string NAME_MAIN_MISSION_CONTAINER = "MainMissions";
    private const string NAME_RANDOM_MISSION_CONTAINER = "RandomMissions";

    private AccountData _account;

    public UICenterOnChild chaptersScrollViewCenterer;
    public GameButtonUI[] chapterButtons;
    public Transform chapterButtonsContainer;
    public GameObject[] chapterScreens;
    public UIScrollView chaptersScrollView;

    public GameObject mapScreen;

    public MissionInfoUI missionInfoScreen;
    public MissionConfigScreenUI missionConfigScreen;

    public GameObject missionInfoHelp;
    public GameObject chapterUnavailable;
    public GameObject stubMissionButtons;
    
    private GameObject _originalHelp;
    private bool _isMissionInfoActive;

    private int _lastAvailableChapter;
    /// <summary>
    /// A value of -1 means no pending target. OnActivated sets it, and DragFinished uses it once
    /// and clears it, so later scroll stops use whichever button is centered.
    /// </summary>
    private int _targetChapterButtonIndex = -1;
    /// <summary>
    /// A value of -1 means no chapter is shown. ActivateChapter then skips deactivation, and
    /// OnActivated uses this value to tell a first opening from a reopening.
    /// </summary>
    private int _currentChapterIndex = -1;

    protected override void Prepare()
    {
        windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);
        windowFrame.SetRightButtonListener(gameObject, "OnMissionSelectClick");

        Log.Debug("Chapters buttons length = " + chapterButtons.Length);
        for (int i = 0; i < chapterButtons.Length; i++)
        {
            // Passing false skips the locked-chapter branch, so each chapter ends unhighlighted
            // with its screen hidden.
            SetChapterActive(i, false);
        }

        // Center-on-child components drive chapter selection through onFinished when present;
        // otherwise the scroll view's own drag-finished event calls DragFinished.
        List<UICenterOnChild> centerOnChilds = Utils.GetComponentsInChildren<UICenterOnChild>(chaptersScrollView.transform);
        if (centerOnChilds.Count > 0) {
            foreach (UICenterOnChild centerOnChild in centerOnChilds) {
                centerOnChild.onFinished = this.DragFinished;
            }
        } else {
            chaptersScrollView.onDragFinished = this.DragFinished;
        }

        // Keeps the default help overlay so SetMissionInfoActive can restore it.
        _originalHelp = screenInfoOverlay;
    }

    private void DragFinished() {
        GameObject chapterButton = null;
        // The index is cleared before centering so it is used only once; later calls fall back to
        // the button the scroll view has centered.
        if (_targetChapterButtonIndex >= 0 && _targetChapterButtonIndex < chapterButtons.Length) {
            chapterButton = chapterButtons[_targetChapterButtonIndex].gameObject;
            _targetChapterButtonIndex = -1;
            UIUtils.CenterScrollViewOnObject(chaptersScrollView, chapterButton);
        } else
            chapterButton = UIUtils.GetScrollViewCenterObject(chaptersScrollView, chapterButtonsContainer).gameObject;

        // Both paths end in OnChapterClick, which maps the button back to its index.
        OnChapterClick(chapterButton);
    }

    protected override void OnActivated()
    {
        _account = ServerRequest.account;
        // determine chapter
        int mission = Utils.FindLastMission(_account);
        // A result of 0 means no mission was found, which is treated as chapter 1; otherwise the
        // chapter comes from the mission's database entry.
        _lastAvailableChapter = mission == 0 ? 1 : MissionsDB.Get(mission).chapter;
        UnityEngine.Debug.Log("Last chapter = " + _lastAvailableChapter);
        for (int i = 0; i < chapterButtons.Length; i++) {
            // Chapters are 1-based and buttons are 0-based: if the last chapter is 3, buttons 0, 1
            // and 2 are enabled.
            chapterButtons[i].SetEnabled(i < _lastAvailableChapter);
        }

        // if we are reopening this screen, so we already SetupMissions, no need to do that again
        if (_currentChapterIndex != -1) {
            return;
        }

        SetMissionInfoActive(false);

        // Converts the 1-based chapter to a button index, e.g. chapter 3 gives button 2, which the
        // next DragFinished selects.
        _targetChapterButtonIndex = _lastAvailableChapter - 1;
    }

    public override void OnBackClick()
    {
        base.OnBackClick();
    }

    public void OnMissionClick(GameObject levelButton)
    {
        // The button's GameObject name must be a numeric mission id, or int.Parse throws;
        // SetChapterActive renames bonus slots to their id to meet this.
        int missionId = int.Parse(levelButton.name);
        missionInfoScreen.Setup(missionId);
        ActivateScreen(missionInfoScreen);
    }

    private void SetMissionInfoActive(bool isActive) {
        if (isActive)
            screenInfoOverlay = missionInfoHelp;
        else
            screenInfoOverlay = _originalHelp;

        UIUtils.SetActive(mapScreen, !isActive);
        UIUtils.SetActive(missionInfoScreen.gameObject, isActive);
        // The right frame button, which leads to mission select, is visible only while mission
        // info is shown.
        UIUtils.SetActive(windowFrame.rightButton.gameObject, isActive);
        _isMissionInfoActive = isActive;
    }

    public void OnMissionSelectClick()
    {
        // Uses the id that missionInfoScreen was set up with in OnMissionClick.
        missionConfigScreen.Setup(missionInfoScreen.missionId);
        ActivateScreen(missionConfigScreen);
    }

    public void OnChapterClick(GameObject chapterButton) {
        // IndexOf gives -1 for an object that is not in chapterButtons; ActivateChapter then only
        // hides the current chapter.
        int chapterId = Array.IndexOf(chapterButtons, chapterButton.GetComponent<GameButtonUI>());
        ActivateChapter(chapterId);
    }
    
    private void SetChapterActive(int chapterIndex, bool isActive)
    {
        GameButtonUI button = chapterButtons[chapterIndex];
        button.SetHighlight(isActive);

        // For a locked chapter, index 3 opens the Necrons shop when it is available; otherwise the
        // unavailable notice is shown. In both cases no chapter screen is activated.
        if (!button.IsEnabled() && isActive)
        {
            bool necronsShop = chapterIndex == 3 &&
                SingletonOneScene<NecronsShop>.Instance().IsNecronsShopAvailable();

            UIUtils.SetActive(chapterUnavailable, !necronsShop);

            if (necronsShop)
            {
                _currentChapterIndex = -1; // чтобы когда магазин закроется по кнопке Назад, показывалась первая глава а не третья
                SingletonOneScene<LobbyUI>.Instance().OpenStore(ShopScreenUI.Folders.NecronsUnlock);
            }

            return;
        }

        UIUtils.SetActive(chapterUnavailable, false);

        GameObject screen = chapterScreens[chapterIndex];
        UIUtils.SetActive(screen, isActive);

        if (isActive)
        {
            bool mainMissions = true; // Mission Buttons
            // Each child of MainMissions must be named by its mission id and carry a
            // ButtonReference whose instance has a MissionButtonUI.
            Transform mainMissionsContainer = screen.transform.FindChild(NAME_MAIN_MISSION_CONTAINER);

            for (int i = 0; i < mainMissionsContainer.childCount; i++)
            {
                Transform mainMissionButton = mainMissionsContainer.GetChild(i);
                ButtonReference reference = mainMissionButton.GetComponent<ButtonReference>();

                int missionId = int.Parse(mainMissionButton.name);

                reference.instance.GetComponent<MissionButtonUI>().Configure(_account, missionId, mainMissions);
            }

            // Bonus missions stuff
            Transform container = screen.transform.FindChild(NAME_RANDOM_MISSION_CONTAINER);

            // A chapter without this container has no bonus missions to place.
            if (container == null)
            {
                return;
            }
            
            List<int> placeIndexes = new List<int>();

            int index = 0;

            // Every slot starts hidden. placeIndexes is the pool of free slot indexes, e.g. four
            // slots give [0,1,2,3].
            foreach (Transform bonusMissionButton in container)
            {
                bonusMissionButton.gameObject.SetActive(false);
                placeIndexes.Add(index++);
            }

            // each mission's place is saved as its index + 1, as 0 is a mission not placed yet
            int[] savedIndexes = Utils.StringToIntArray(PlayerPrefs.GetString("random_missions_list"));
            // If the saved list's length differs from the account's random missions, it is
            // replaced by zeros, so each mission in this chapter draws a new slot.
            if (savedIndexes.Length != _account.randomMissions.Count) {
                savedIndexes = new int[_account.randomMissions.Count];
            }

            for (int i = 0; i < _account.randomMissions.Count; i++)
            {
                // Removes the slots already saved for this chapter's missions from the pool, so
                // new draws avoid them.
                if (savedIndexes[i] != 0 && MissionsDB.Get(_account.randomMissions[i]).chapter - 1 == chapterIndex)
                {
                    placeIndexes.Remove(savedIndexes[i] - 1);
                }
            }

            bool needToSaveIndexes = false;
            for (int i = 0; i < _account.randomMissions.Count; i++)
            {
                int missionId = _account.randomMissions[i];

                MissionData data = MissionsDB.Get(missionId); // get data containing chapter of this mission
                int currentMissionChapterIndex = data.chapter - 1;

                if (currentMissionChapterIndex != chapterIndex)
                {
                    continue;
                }

                // A saved value of 3 gives slot 2. A saved 0 gives -1, so a slot is drawn from the
                // pool, removed from it and stored as slot + 1.
                int placeIndex = savedIndexes[i] - 1;
                if (placeIndex < 0)
                {
                    int placeIndexInPool = GameUtils.Random(placeIndexes.Count);
                    placeIndex = placeIndexes[placeIndexInPool];
                    placeIndexes.RemoveAt(placeIndexInPool);
                    savedIndexes[i] = placeIndex + 1;
                    needToSaveIndexes = true;
                }

                Transform placeForMissionButton = container.GetChild(placeIndex);
                placeForMissionButton.gameObject.SetActive(true);
                    
                // The invariant-culture id lets OnMissionClick parse the name back.
                placeForMissionButton.name = missionId.ToString(CultureInfo.InvariantCulture);
                ButtonReference reference = placeForMissionButton.GetComponent<ButtonReference>();

                reference.instance.gameObject.name = placeForMissionButton.name;
                
                reference.instance.GetComponent<MissionButtonUI>().Configure(_account, missionId, mainMissions);
            }

            // Writes only when a new slot was drawn, so placements stay the same on later visits.
            if (needToSaveIndexes)
            {
                PlayerPrefs.SetString("random_missions_list", Utils.IntArrayToString(savedIndexes));
                PlayerPrefs.Save();
            }
        }
    }

    private bool ActivateChapter(int chapterId)
    {
        // Choosing the chapter that is already shown does nothing and returns false.
        if (_currentChapterIndex == chapterId) {
            return false;
        }
        
        if (_currentChapterIndex != -1) {
            SetChapterActive(_currentChapterIndex, false);
        }

        _currentChapterIndex = chapterId;
        
        if (_currentChapterIndex != -1) {
            SetChapterActive(_currentChapterIndex, true);
        }

        return true;
    }

    public void ActivateNecronsChapter()
    {
        // Selects the last chapter button through the same path as a click.
        OnChapterClick(chapterButtons[chapterButtons.Length - 1].gameObject);
    }

}
