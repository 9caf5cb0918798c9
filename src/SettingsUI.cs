/*
 * Drives the settings window by keeping persisted player flags (sound, music, grid, HD quality, AI
 * haste, end-turn confirmation) in step with their buttons. Start and OnEnable read each flag from
 * PlayerPrefs and set the matching button highlight. Each click handler flips one flag, saves
 * PlayerPrefs at once and tells the live system that uses it, such as SoundManager, a CellMap or
 * AIHasteManager. The static Is... getters read each key with its default and need no instance to
 * be queried. Other handlers open child dialogs and register them with HardwareButtonController,
 * open external pages, show ads, or disconnect and reload a scene for sign-in and quality changes.
 */
using FyberPlugin;
using GooglePlayGames;
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Operations;
using UnityEngine.SocialPlatforms;

/// <summary>
/// Settings window
/// </summary>
public class SettingsUI : MonoBehaviour
{
    // Child window container
    public Transform parentWindow;
    /// <summary>
    /// Highlighted while the matching channel is audible; SetMute sets the highlight to the
    /// opposite of the mute flag.
    /// </summary>
    public GameButtonUI soundButton;
    public GameButtonUI musicButton;
    // Credits dialog
    public GameObject creditsDialog;
    /// <summary>
    /// Shown in place of this window by OnLanguagesClick, which calls Init on it before activating
    /// it.
    /// </summary>
    public LanguagesUI languagesDialog;
    // Final dialog
    public GameObject finalDialog;

    // Intro movie player texture
    public UITexture movieTexture;
    public AudioSource movieAudio; // audio for intro
    /// <summary>
    /// These go, with the texture and audio above, to Utils.PlayIntroMovie when the intro is
    /// replayed from settings.
    /// </summary>
    public GameObject moviePlayer;
    public GameObject uiToHide; // ui for lobby

    // Credits facebook (new) icon 
    public GameObject creditsIconFb;
    /// <summary>
    /// Toggled in OnEnable the same way as the Facebook icon.
    /// </summary>
    public GameObject creditsIconTw;
    // Background border
    public UISprite border;
    // Base button height
    public float buttonHeight = 120.0f;
    // Ratio between Fixed and Max long menu button scale
    public float longMenuScale = 0.9f;

    // default URL of the server which supports player rating view
    public string defaultRatingURL = "http://www.game-site.example/#/rating/";
    // default URL for game site
    public string defaultGameURL = "http://www.game-site.example/";
    // default URL for publisher site
    public string defaultTalrinixURL = "http://www.publisher.example/";
    /// <summary>
    /// The support and forum URLs are opened as they are; only the rating URL gets the account id
    /// appended.
    /// </summary>
    public string defaultSupportURL = "http://www.publisher.example/contacts/";
    public string defaultForumURL = "http://www.publisher.example/forum/";
    public GameButtonUI languageButton;
    public GameButtonUI introButton;
    public GameButtonUI creditsButton;
    /// <summary>
    /// Start activates the logout and achievements buttons when the user is authorized and the
    /// login button otherwise, and only when a LobbyLogic exists.
    /// </summary>
    public GameButtonUI androidLoginButton;
    public GameButtonUI androidLogoutButton;
    public GameButtonUI achievementsListButton;
    public GameButtonUI qualityButton;
    public GameButtonUI gridButton;
    public GameButtonUI endTurnDialogButton;
    public GameButtonUI hasteAIButton;
    /// <summary>
    /// Hidden in Start and revealed by OnSecretClick after enough alternating music and sound
    /// clicks.
    /// </summary>
    public GameObject weaponsScreenButton;

    /// <summary>
    /// The three labels are filled in Start from ServerRequest.account, and only when an account
    /// exists.
    /// </summary>
    public UILabel userName;
    public UILabel userId;
    public UILabel pvpRating;

    public UISprite wolf;
    private bool _appPaused;
    private bool _startOpenFbPage;
    /// <summary>
    /// Prevents a second intro coroutine from starting while one is playing; the playback callback
    /// clears it.
    /// </summary>
    private bool _startPlayIntro;
    /// <summary>
    /// Remembers which network the pending reward request was for, because the response callback
    /// receives only the server response.
    /// </summary>
    private bool _openFacebookAfterReward;

    public static void LoadMuteState()
    {
            
    }

    /// <summary>
    /// Each getter turns the stored int into a bool by testing for 1, so any other stored value
    /// reads as false; the second argument of GetInt is the value used when the key was never
    /// saved.
    /// </summary>
    public static bool IsSoundMuted()
    {
        return PlayerPrefs.GetInt("mute_sound", 0) == 1;
    }

    public static bool IsVisibleGrid()
    {
        return PlayerPrefs.GetInt("visible_grid", 0) == 1;
    }

    public static bool IsHDEnabled()
    {
        return PlayerPrefs.GetInt("is_hd", 0) == 1;
    }

    public static bool IsHasteAI()
    {
        return PlayerPrefs.GetInt("haste_ai", 0) == 1;
    }

    public static bool IsShowEndTurnConfirmation()
    {
        // The default of 1 means the end-turn confirmation is shown until the player turns it off.
        return PlayerPrefs.GetInt("end_turn_confirm", 1) == 1;
    }

    public static bool IsMusicMuted()
    {
        // -1 marks a music key that was never written; the music flag is then seeded from the
        // sound flag and saved, e.g. mute_sound=1 with no mute_music stores mute_music=1 and
        // returns true.
        int mute = PlayerPrefs.GetInt("mute_music", -1);
        if (mute == -1)
        {
            // update one state if it was prev
            mute = PlayerPrefs.GetInt("mute_sound", 0);
            PlayerPrefs.SetInt("mute_music", mute);
            PlayerPrefs.Save();
        }
        return mute == 1;
    }

    public void Start()
    {
        UIUtils.SetActive(weaponsScreenButton, false);
        // SetMute also writes both mute keys back with their current values and asks SoundManager
        // to refresh.
        SetMute(false, IsSoundMuted());
        SetMute(true, IsMusicMuted());

        if (gridButton != null)
        {
            gridButton.SetHighlight(IsVisibleGrid());
        }

        if (endTurnDialogButton != null)
        {
            endTurnDialogButton.SetHighlight(IsShowEndTurnConfirmation());
        }

        if (hasteAIButton != null)
        {
            hasteAIButton.SetHighlight(IsHasteAI());
        }

        LanguageData data = LanguagesDB.GetLanguageData(Localization.language);
        if (data != null && languageButton != null)
        {
            languageButton.SetText(data.localizedName);
            languageButton.SetImageName(data.name);
        }

        AccountData account = ServerRequest.account;
        if (account != null && userName != null)
        {
            userName.text = account.name;
        }

        if (account != null && userId != null)
        {
            userId.text = string.Format("ID:{0}", account.id);
        }

        if (account != null && pvpRating != null)
        {
            pvpRating.text = string.Format("PvP:{0}", account.pvpRating);
        }

        if (wolf != null)
        {
            wolf.depth = -10;
        }

        // The remaining steps set up the sign-in buttons, and they run only when a LobbyLogic
        // exists in the scene.
        if (!SingletonOneScene<LobbyLogic>.IsExists())
        {
            return;
        }

        bool isLoggedIn = ConnectionLogic.isUserAuthorized;
        float height = isLoggedIn ? buttonHeight * 2 : buttonHeight;

        if (isLoggedIn)
        {
            androidLogoutButton.gameObject.SetActive(true);
            achievementsListButton.gameObject.SetActive(true);
        }
        else
        {
            androidLoginButton.gameObject.SetActive(true);
        }
    }

    public void OnEnable()
    {
        bool socialNotVisited = false;
        // socialNotVisited is false, so && short-circuits: both social icons are deactivated and
        // the account flags are not read.
        UIUtils.SetActive(creditsIconFb, socialNotVisited && !ServerRequest.account.facebookVisited);
        UIUtils.SetActive(creditsIconTw, socialNotVisited && !ServerRequest.account.twitterVisited);
        if (qualityButton != null)
        {
            // On devices that cannot use HD the button is disabled and its highlight is left as it
            // was.
            if (ApplicationWrapper.IsDeviceHDCompatible)
            {
                qualityButton.SetEnabled(true);
                qualityButton.SetHighlight(IsHDEnabled());
            }
            else
            {
                qualityButton.SetEnabled(false);
            }
        }
    }

    // UI events
    public void OnSoundClick()
    {
        SetMute(false, !(IsSoundMuted()));
        // A sound click counts toward the secret only if the previous click was on music; two
        // sound clicks in a row reset the counter.
        OnSecretClick(_musicClicked);
        _musicClicked = false;
    }

    public void OnMusicClick()
    {
        SetMute(true, !(IsMusicMuted()));
        // A music click counts unless the previous click was also on music, so only alternating
        // clicks keep the count growing.
        OnSecretClick(!_musicClicked);
        _musicClicked = true;
    }

    public void OnGridClick()
    {
        // Both this line and the next read the flag before it is saved, so the button shows the
        // new state and the key is written as the inverse of the old value.
        gridButton.SetHighlight(!IsVisibleGrid());
        PlayerPrefs.SetInt("visible_grid", IsVisibleGrid() ? 0 : 1);
        PlayerPrefs.Save();
        // FindObjectOfType returns null when the scene has no CellMap, and then only the
        // preference changes.
        var map = FindObjectOfType(typeof(CellMap)) as CellMap;
        if (map != null)
        {
            map.UpdateGrid();
        }
    }

    public void OnQualityClick()
    {
        var hd = !IsHDEnabled();
        qualityButton.SetHighlight(hd);

        PlayerPrefs.SetInt("is_hd", hd ? 1 : 0);
        // Both keys are saved before the dialog appears, so choosing cancel still leaves the new
        // quality stored for the next launch.
        PlayerPrefs.SetInt("clean_bundles", 1);
        PlayerPrefs.Save();

        MessageBox.ShowMessage("dialog_text_restart_game_to_apply", null, null, "button_restart", OnRestartGameConfirmed, "button_cancel", null);
    }

    public void OnHasteAIButtonClick()
    {
        if (hasteAIButton != null)
        {
            hasteAIButton.SetHighlight(!IsHasteAI());
        }

        // Like the grid toggle, the highlight and the stored value are both derived from the flag
        // before it is saved.
        PlayerPrefs.SetInt("haste_ai", IsHasteAI() ? 0 : 1);
        PlayerPrefs.Save();

        if (AIHasteManager.Instance() != null)
        {
            AIHasteManager.Instance().SetDirty();
        }
    }

    /// <summary>
    /// Unlike OnShowEndTurnDialogClick, this highlights the sending button when confirmation is now
    /// off, and it works on whichever button sent the event.
    /// </summary>
    public static void OnDontShowEndTurnDialogClick(GameObject sender)
    {
        PlayerPrefs.SetInt("end_turn_confirm", IsShowEndTurnConfirmation() ? 0 : 1);
        PlayerPrefs.Save();
        GameButtonUI button = sender.GetComponent<GameButtonUI>();
        if (button != null)
        {
            button.SetHighlight(!IsShowEndTurnConfirmation());
        }
    }

    public void OnShowEndTurnDialogClick()
    {
        PlayerPrefs.SetInt("end_turn_confirm", IsShowEndTurnConfirmation() ? 0 : 1);
        PlayerPrefs.Save();
        if (endTurnDialogButton != null)
        {
            endTurnDialogButton.SetHighlight(IsShowEndTurnConfirmation());
        }
    }

    public void OnRestartGameConfirmed()
    {
        // Disconnects first, then applies graphics settings and clears the cross-scene cooldown
        // listeners before the bundle loading scene is loaded.
        ServerRequest.Disconnect();

        ApplicationWrapper.ApplyGraphicsSettings();

        SingletonCrossScene<CooldownManager>.Instance().ResetAllCooldownListeners();
        ApplicationWrapper.LoadLevel("BundlesLoadingScene");
    }

    /// <summary>
    /// Counts secret clicks and shows the weapons screen button after enough of them
    /// </summary>
    private void OnSecretClick(bool activate)
    {
        if (activate)
        {
            // The pre-increment means the button appears on the eleventh counted click, e.g.
            // eleven alternating clicks that start with music.
            if (++_secretClickCounter > 10)
            {
                UIUtils.SetActive(weaponsScreenButton, true);
            }
        }
        else
        {
            _secretClickCounter = 0;
        }
    }

    public void OnWeaponsScreenButtonClick()
    {
        // Settings are closed before LobbyUI is asked for the weapons screen, so a LobbyUI must
        // exist in the scene.
        OnCloseSettingsClick();
        SingletonOneScene<LobbyUI>.Instance().ShowWeaponsScreen();
    }

    private int _secretClickCounter;
    private bool _musicClicked;

    /// <summary>
    /// isMusic selects both the button and the PlayerPrefs key; SoundManager re-reads the settings
    /// only if it already exists.
    /// </summary>
    private void SetMute(bool isMusic, bool isMute)
    {
        if(isMusic)
        {
            musicButton.SetHighlight(!isMute);
        }
        else
        {
        soundButton.SetHighlight(!isMute);
        }
        PlayerPrefs.SetInt(isMusic ? "mute_music": "mute_sound", isMute ? 1 : 0);
        PlayerPrefs.Save();
        if(SoundManager.IsExists())
        {
            SoundManager.Instance().UpdateSoundAndMusicSettings();
        }
    }

    public void OnCreditsClick()
    {
        UIUtils.SetActive(creditsDialog, true);
        SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(creditsDialog);
    }

    public void OnIntroMovieClick()
    {
        if (!_startPlayIntro)
        {
            _startPlayIntro = true;
            // The completion callback resets _startPlayIntro, which allows the intro to be played
            // again.
            StartCoroutine(Utils.PlayIntroMovie(true, movieTexture, movieAudio, moviePlayer, uiToHide, () => _startPlayIntro = false));
        }
    }

    public void OnFinalDialogClick()
    {
        UIUtils.SetActive(finalDialog, true);
        SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(finalDialog);
    }
    public void OnIntroSkip()
    {
    }

    public void OnMoreGamesClick()
    {
        const string LINK = "http://licensing.partner.example";
        Application.OpenURL(LINK);
    }

    public void OnWHAppLinkClick()
    {
        const string LINK = "https://play.google.com/store/apps/details?id=com.example.newsapp";
        Application.OpenURL(LINK);
        SingletonCrossScene<AnalyticsHelper>.Instance().OnWHAppLink(Application.platform.ToString());
    }

    public void OnLanguagesClick()
    {
        // This window is hidden first, so the languages dialog takes its place instead of stacking
        // over it.
        UIUtils.SetActive(gameObject, false);
        languagesDialog.Init();
        UIUtils.SetActive(languagesDialog.gameObject, true);
        SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(languagesDialog.gameObject);
    }

    public void OnFyberClick()
    {
        SingletonCrossScene<AdsHelper>.Instance().ShowSPAds();
    }

    public void OnChartboostClick()
    {
        SingletonCrossScene<AdsHelper>.Instance().ShowCBAds();
    }

    public void OnRewardedVideoClick()
    {
        SingletonCrossScene<AdsHelper>.Instance().ShowRewardedAds();
    }

    public void OnFacebookClick()
    {
        AnalyticsHelper.OnOpenSocialNetwork(AnalyticsHelper.SocialNetworks.Facebook);
        const string LINK = "https://www.facebook.com/example.game";
        Application.OpenURL(LINK);
    }

    void OnApplicationPause()
    {
        _appPaused = true;
    }

    public void OnTwitterClick()
    {
        AnalyticsHelper.OnOpenSocialNetwork(AnalyticsHelper.SocialNetworks.Twitter);
        const string LINK = "https://twitter.com/example_game";
        Application.OpenURL(LINK);
    }

    public void OnVkClick()
    {
        AnalyticsHelper.OnOpenSocialNetwork(AnalyticsHelper.SocialNetworks.VK);
        const string LINK = "https://vk.com/example_game";
        Application.OpenURL(LINK);
    }
  
    public void OnCloseSettingsClick()
    {
        UIUtils.SetActive(gameObject, false);
    }

    public void OnLoginGPSClick()
    {
        MessageBox.ShowMessage(true, "popup_login_gps", null, null,
            "button_ok", () =>
            {
                PlayerPrefs.SetInt("should_login_to_gps", 1);
                PlayerPrefs.Save();
                ServerRequest.Disconnect();
                ApplicationWrapper.LoadLevel("ConnectionScene");
            }, "button_cancel", null);
    }

    public void OnLogoutGPSClick()
    {
        MessageBox.ShowMessage(true, "popup_logout_gps", null, null,
            "button_ok", () =>
            {
                PlayGamesPlatform playGamesPlatform = PlayGamesPlatform.Instance;
                playGamesPlatform.SignOut();
                PlayerPrefs.SetInt("should_login_to_gps", 0);
                PlayerPrefs.Save();
                ServerRequest.Disconnect();
                ApplicationWrapper.LoadLevel("ConnectionScene");
            }, "button_cancel", null);
    }

    public void OnAchievementsListClick()
    {
        Social.ShowAchievementsUI();
    }

    private void GetRewardForSocial(bool facebook)
    {
        ProgressDialogUI.ShowProgress("label_status_connecting", true);
        _openFacebookAfterReward = facebook; // need to know after send request
        // The two network flags are always opposite here, so each request is for exactly one
        // network.
        ServerRequest.RedeemPromoSite(facebook, !facebook, OnOpenSocialRewardResponse);
    }

    private void OnOpenSocialRewardResponse(AbstractResponse response)
    {
        ProgressDialogUI.Hide();
        // The cast expects a RedeemPromoCodeResponse; an invalid response only hides the progress
        // dialog and grants nothing.
        RedeemPromoCodeResponse redeemResponse = (RedeemPromoCodeResponse)response;
        if (!redeemResponse.isValid)
        {
            return;
        }
        AccountUtils.GrantReward(ServerRequest.account, redeemResponse.reward);
        if (ServerRequest.account != null)
        {
            // The visited flags are only ever set, never cleared, and exactly one of them is set
            // for each reward.
            ServerRequest.account.facebookVisited |= _openFacebookAfterReward;
            ServerRequest.account.twitterVisited |= !_openFacebookAfterReward;
        }
        Utils.SaveAccount();
        // Settings stay hidden while the rewards screen is shown; its close callback reopens
        // settings and then opens the matching social page.
        UIUtils.SetActive(gameObject, false);

        if (_openFacebookAfterReward)
        {
            SingletonOneScene<LobbyUI>.Instance().OpenRewardsScreen(redeemResponse.reward, () =>
            {
                UIUtils.SetActive(gameObject, true);
                OnFacebookClick();
            });
        }
        else
        {
            SingletonOneScene<LobbyUI>.Instance().OpenRewardsScreen(redeemResponse.reward, () =>
            {
                UIUtils.SetActive(gameObject, true);
                OnTwitterClick();
            });
        }
    }

    public void OnRatingClick()
    {
        AnalyticsHelper.OnOpenSocialNetwork(AnalyticsHelper.SocialNetworks.RatingPage);
        string link = LocalizationUtils.LocalizeText("player_rating_url");
        // A localized value without "http" means the key has no real translation, so the default
        // base is used; the account id is appended in both cases, e.g. a base ending in "/rating/"
        // and id 42 gives one ending in "/rating/42".
        if (!link.Contains("http")) //link was not localized
        {
            link = defaultRatingURL;
        }
        link += ServerRequest.account.id.ToString();
        Application.OpenURL(link);
    }

    public void OnGameURLClick()
    {
        Application.OpenURL(defaultGameURL);
    }

    public void OnTalrinixURLClick()
    {
        Application.OpenURL(defaultTalrinixURL);
    }

    public void OnSupportURLClick()
    {
        Application.OpenURL(defaultSupportURL);
    }

    public void OnForumURLClick()
    {
        Application.OpenURL(defaultForumURL);
    }

    public void OnStoreClick()
    {
        const string LINK = "https://play.google.com/store/apps/details?id=com.example.game";
        Application.OpenURL(LINK);
    }
}
