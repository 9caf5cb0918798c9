/*
 * Runs the lobby scene: sets up its dialogs and screens once, sends the main screen buttons to
 * SwitchableScreen, and shows the main screen only while no switchable screen is current. Init
 * must run before Update does any work. It hides the dialogs, prepares every screen and then hides
 * all but the current one, may open the daily reward, and asks the server for suggestions. The
 * response to that request shows or hides the offer and gift box buttons. The static pool getters
 * build card pools lazily on the scene's lobby instance.
 */
using System;
using System.Collections;
using UnityEngine;
using SelroVan.GameData;

public class LobbyUI : SingletonOneScene<LobbyUI>
{
    /// <summary>
    /// The name GetCurrentScreenName returns when no screen is current.
    /// </summary>
    public const string MAIN_SCREEN_NAME = "_MainLobbyScreen";

    private const int CARDS_POOL_SIZE = 10;
    private const int CARD_LEVELS_CONTAINERS_POOL_SIZE = 12;

    public GameObject mainScreen;
    public GameObject playDialog;
    public UILabel statusLabel;

    public MessageBox messageBox;
    public ProgressDialogUI progressDialog;
    public SettingsUI settings;

    public MissionsMapScreenUI screenMissions;
    public MissionConfigScreenUI screenMissionConfig;
    public SquadScreenUI screenSquad;
    public UpgradesAndBonusesScreenUI screenUpgrades;
    public DeckCardsEditor2UI screenDecks;
    public CraftScreen screenCraft;
    public ShopScreenUI screenShop;
    public PvpSearchScreenUI screenPvpSearch;
    public WeaponsScreen screenWeapons;
    public AdsScreenUI screenAds;
    public RewardScreenContainerUI screenRewards;
    public DailyRewardScreen screenDailyReward;
    public SpecialOfferScreenUI screenSpecialOffer;
    public GiftBoxMinigame screenGiftBox;
    public SuggestionUI suggestion;
    public GameObject giftBoxButton;

    public CardContainer cardContainerPrefab;
    public CardLevelsContainer2 cardLevelsContainerPrefab;
    public Transform poolsRoot;

    private ObjectsPool<CardContainer> _cardsPool;
    private ObjectsPool<CardLevelsContainer2> _cardLevelsContainersPool2;

    private SwitchableScreen _loadingScreen;
    private bool _isInited;

    public void Init(SwitchableScreen loadingScreen)
    {
        _loadingScreen = loadingScreen;

        MessageBox.SetInstance(messageBox);
        ProgressDialogUI.SetInstance(progressDialog);
        UIUtils.SetActive(messageBox != null ? messageBox.gameObject : null, false);
        UIUtils.SetActive(settings != null ? settings.gameObject : null, false);
        UIUtils.SetActive(playDialog, false);
        // the shared rewards screen is looked up while it is still shown, then hidden until there is something to show
        if (RewardsScreenUI.Instance() != null)
        {
            UIUtils.SetActive(RewardsScreenUI.Instance().gameObject, false);
        }

        if (_loadingScreen != null)
        {
            // The loading screen is closed and hidden, and it is left out of the preparation
            // below.
            _loadingScreen.CloseScreen();
            UIUtils.SetActive(_loadingScreen.gameObject, false);
        }

        // every screen is made ready while the scene still shows it (screens set each other up before
        // they are shown); then only the screen on top of the stack is shown
        SwitchableScreen current = SwitchableScreen.GetCurrentScreen();
        SwitchableScreen[] screens = (SwitchableScreen[])FindObjectsOfType(typeof(SwitchableScreen));
        foreach (SwitchableScreen screen in screens)
        {
            if (screen != _loadingScreen)
            {
                screen.PrepareScreen();
            }
        }
        // When no screen is current, every screen is hidden and the main screen shows.
        foreach (SwitchableScreen screen in screens)
        {
            if (screen != current)
            {
                UIUtils.SetActive(screen.gameObject, false);
            }
        }

        // From here on, Update keeps the main screen in step with the current screen.
        _isInited = true;

        if (SingletonOneScene<NecronsShop>.IsExists())
        {
            SingletonOneScene<NecronsShop>.Instance().UpdateLobbyButton();
        }

        // A daily reward result of 0 or more opens the daily reward screen before the main screen
        // is updated.
        if (ServerRequest.account != null && AccountUtils.GetCurrentDailyReward(ServerRequest.account) >= 0)
        {
            ShowDailyReward();
        }
        // This runs after the daily reward check, so the main screen is hidden at once if that
        // screen became current.
        UpdateMainScreen();

        // The answer arrives later in OnSuggestionsResponse.
        ServerRequest.RequestSuggestions(OnSuggestionsResponse);
    }

    public void Update()
    {
        if (_isInited)
        {
            UpdateMainScreen();
        }
    }

    public string GetCurrentScreenName()
    {
        SwitchableScreen current = SwitchableScreen.GetCurrentScreen();
        return current != null ? current.name : MAIN_SCREEN_NAME;
    }

    public void SetStatusText(string text)
    {
        if (statusLabel != null)
        {
            statusLabel.text = text;
        }
    }

    public IEnumerator ActivateScreenCoroutine(SwitchableScreen screen)
    {
        // Waits one frame before switching screens.
        yield return null;
        SwitchableScreen.ActivateScreen(screen);
    }

    #region main screen buttons

    public void OnPlayClick()
    {
        UIUtils.SetActive(playDialog, true);
        // The subscription lets the hardware back button act on the dialog.
        SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(playDialog);
    }

    public void OnMissionsClick()
    {
        UIUtils.SetActive(playDialog, false);
        SwitchableScreen.ActivateScreen(screenMissions);
    }

    public void OnPvpClick()
    {
        UIUtils.SetActive(playDialog, false);
        // The config screen is set up for PvP before it is shown.
        screenMissionConfig.Setup(MissionConfigScreenUI.PVP_MISSION_ID);
        SwitchableScreen.ActivateScreen(screenMissionConfig);
    }

    public void OnSquadClick()
    {
        SwitchableScreen.ActivateScreen(screenSquad);
    }

    public void OnUpgradesClick()
    {
        SwitchableScreen.ActivateScreen(screenUpgrades);
    }

    public void OnDecksClick()
    {
        SwitchableScreen.ActivateScreen(screenDecks);
    }

    public void OnCraftClick()
    {
        SwitchableScreen.ActivateScreen(screenCraft);
    }

    public void OnShopClick()
    {
        OpenStore(ShopScreenUI.Folders.Credits);
    }

    public void OnDailyRewardClick()
    {
        ShowDailyReward();
    }

    public void OnSettingsClick()
    {
        if (settings == null)
        {
            return;
        }
        UIUtils.SetActive(settings.gameObject, true);
        SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(settings.gameObject);
    }

    public void OnSuggestionClick()
    {
        // Does nothing until a suggestion has been received.
        if (suggestion != null && suggestion.suggestionState != null)
        {
            suggestion.OnSpecialOfferScreenClick();
        }
    }

    public void OnGiftBoxClick()
    {
        screenGiftBox.Show(true);
    }

    #endregion

    public void OpenStore(ShopScreenUI.Folders folder)
    {
        // The folder is set before activation so the shop opens on it.
        screenShop.SetFolder(folder);
        SwitchableScreen.ActivateScreen(screenShop);
    }

    public void OpenCreditsStore()
    {
        OpenStore(ShopScreenUI.Folders.Credits);
    }

    public void OnMateShopScreenClick()
    {
        OpenStore(ShopScreenUI.Folders.Mates);
    }

    public void ShowWeaponsScreen()
    {
        SwitchableScreen.ActivateScreen(screenWeapons);
    }

    public void OpenRewardsScreen(GameUtils.CashAndCardsReward reward, Action onClose)
    {
        screenRewards.Setup(reward, onClose);
        SwitchableScreen.ActivateScreen(screenRewards);
    }

    public void SpecialOfferScreenActivate(SuggestionState suggestionState, long startTime)
    {
        if (suggestionState == null)
        {
            return;
        }

        // Gift box suggestions go to the gift box screen and all others to the special offer
        // screen; both are used as StarterPackScreenUI.
        StarterPackScreenUI screen = GiftBoxMinigame.IsGiftBoxSuggestion(suggestionState.strId)
            ? (StarterPackScreenUI)screenGiftBox
            : screenSpecialOffer;
        screen.OnDataResponse(suggestionState, false);
        // startTime is applied after OnDataResponse and only when positive; otherwise the screen
        // keeps its own value.
        if (startTime > 0)
        {
            screen.startTime = startTime;
        }
        screen.Show(true);
    }

    public static void ShowPopup(string locKey, bool isAlert = false)
    {
        MessageBox.ShowMessage(locKey, "button_ok");
        MessageBox.SetAlertIconVisible(isAlert);
    }

    public static bool ShowArmorUnlockDialog(AccountData.ArmorType armorType, Action onConfirm)
    {
        AccountData account = ServerRequest.account;
        // Returns false and shows nothing when there is no account, the armor is already unlocked
        // or no message box exists. True means the dialog is up and onConfirm waits on the player.
        if (account == null || account.IsArmorUnlocked(armorType) || !MessageBox.IsExists())
        {
            return false;
        }

        string price = Utils.CashToString(OperationsCalculator.GetArmorUnlockPrice(armorType));
        // Example: armor type 2 is named by the key "armor_type_2".
        string armorName = LocalizationUtils.LocalizeText("armor_type_" + (int)armorType);
        string text = LocalizationUtils.LocalizeText("dialog_text_unlock_armor", armorName, price);
        MessageBox.ShowMessage(false, text, null, null, price, onConfirm, "button_cancel", null);
        return true;
    }

    public static ObjectsPool<CardContainer> GetCardsPool()
    {
        LobbyUI lobby = Instance();
        // The pool is made on the first request, under poolsRoot or else the lobby itself, with
        // size CARDS_POOL_SIZE.
        if (lobby._cardsPool == null)
        {
            lobby._cardsPool = new ObjectsPool<CardContainer>(lobby.GetPoolsRoot(), CARDS_POOL_SIZE, lobby.cardContainerPrefab);
        }
        return lobby._cardsPool;
    }

    public static ObjectsPool<CardLevelsContainer2> GetCardLevelsContainersPool2()
    {
        LobbyUI lobby = Instance();
        if (lobby._cardLevelsContainersPool2 == null)
        {
            lobby._cardLevelsContainersPool2 = new ObjectsPool<CardLevelsContainer2>(lobby.GetPoolsRoot(), CARD_LEVELS_CONTAINERS_POOL_SIZE, lobby.cardLevelsContainerPrefab);
        }
        return lobby._cardLevelsContainersPool2;
    }

    private Transform GetPoolsRoot()
    {
        return poolsRoot != null ? poolsRoot : transform;
    }

    private void UpdateMainScreen()
    {
        bool isMain = SwitchableScreen.GetCurrentScreen() == null;
        // SetActive is called only when visibility must change, since this runs every frame.
        if (mainScreen != null && mainScreen.activeSelf != isMain)
        {
            UIUtils.SetActive(mainScreen, isMain);
        }
    }

    private void ShowDailyReward()
    {
        if (screenDailyReward != null)
        {
            SwitchableScreen.ActivateScreen(screenDailyReward);
        }
    }

    private void OnSuggestionsResponse(SelroVan.Operations.AbstractResponse response)
    {
        // Any other response type leaves both suggestions null, which hides both buttons.
        SelroVan.Operations.ReceiveSuggestionResponse suggestionsResponse = response as SelroVan.Operations.ReceiveSuggestionResponse;

        SuggestionState offer = null;
        SuggestionState giftBox = null;
        if (suggestionsResponse != null && suggestionsResponse.suggestions != null)
        {
            foreach (SuggestionState state in suggestionsResponse.suggestions)
            {
                if (GiftBoxMinigame.IsGiftBoxSuggestion(state.strId))
                {
                    // Only the first gift box suggestion and the first other suggestion are kept;
                    // later ones are ignored.
                    giftBox = giftBox ?? state;
                }
                else
                {
                    offer = offer ?? state;
                }
            }
        }

        if (suggestion != null)
        {
            // Without an offer the button is hidden, but its last suggestionState stays.
            UIUtils.SetActive(suggestion.gameObject, offer != null);
            if (offer != null)
            {
                suggestion.suggestionState = offer;
            }
        }

        if (giftBox != null)
        {
            screenGiftBox.OnDataResponse(giftBox, false);
        }
        UIUtils.SetActive(giftBoxButton, giftBox != null);
    }
}
