/*
 * Shows one button per entry in LanguagesDB over the settings panel and switches the game's
 * language on a click. Buttons are kept in a list and reused by index across calls to Init. New
 * ones are made only when the list is too short, and surplus ones are hidden. A successful choice
 * is saved to PlayerPrefs, moves the highlight and returns to the settings panel.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class LanguagesUI : MonoBehaviour
{
    public GameButtonUI languageButtonPrefab;
    public UIGrid languagesGrid;
    public GameObject settings;

    private readonly List<GameButtonUI> _buttons = new List<GameButtonUI>();

    public void Init()
    {
        int index = 0;
        foreach (LanguageData language in LanguagesDB.Iterator())
        {
            GameButtonUI button = GetButton(index++);
            // The button's name is the language name, which the click handler and the highlight
            // loop in SelectLanguage match on.
            button.name = language.name;
            button.SetText(language.localizedName, false);
            button.SetImageName(language.name);
            // The click is sent to the method named here, so this string must match
            // OnLanguageClick.
            button.SetTarget(gameObject, "OnLanguageClick");
            button.SetHighlight(language.name == Localization.language);
            UIUtils.SetActive(button.gameObject, true);
        }
        for (int i = index; i < _buttons.Count; i++)
        {
            UIUtils.SetActive(_buttons[i].gameObject, false);
        }
        if (languagesGrid != null)
        {
            languagesGrid.repositionNow = true;
        }
    }

    public void OnLanguageClick(GameObject button)
    {
        // The clicked object may be the button or a child of it, so the search goes up to the
        // GameButtonUI.
        GameButtonUI buttonUI = button != null ? NGUITools.FindInParents<GameButtonUI>(button) : null;
        if (buttonUI != null)
        {
            SelectLanguage(buttonUI.name);
        }
    }

    public void SelectLanguage(string languageName)
    {
        // On failure nothing is saved and the dialog stays open.
        if (!GameDataManager.SetCurrentLanguage(languageName))
        {
            Debug.LogError("Can't set the language " + languageName);
            return;
        }
        // the player chose: the device's language no longer decides
        PlayerPrefs.SetInt("auto_language", 1);
        PlayerPrefs.Save();

        foreach (GameButtonUI button in _buttons)
        {
            button.SetHighlight(button.name == languageName);
        }
        Close();
    }

    public void Close()
    {
        SingletonCrossScene<HardwareButtonController>.Instance().Unsubscribe(gameObject);
        UIUtils.SetActive(gameObject, false);
        UIUtils.SetActive(settings, true);
    }

    // the back button hides the dialog without Close: the settings it covers come back all the same
    public void OnDisable()
    {
        UIUtils.SetActive(settings, true);
    }

    private GameButtonUI GetButton(int index)
    {
        // The list grows only up to the requested index, parenting new buttons under the grid when
        // one is set.
        while (_buttons.Count <= index)
        {
            GameButtonUI button = (GameButtonUI)Instantiate(languageButtonPrefab);
            Utils.ParentTo(button.gameObject, languagesGrid != null ? languagesGrid.transform : transform);
            _buttons.Add(button);
        }
        return _buttons[index];
    }
}
