using System;
using UnityEngine;
using System.Collections.Generic;
using SelroVan;
using static SelroVan.GameData.InappData;
using SelroVan.Operations;
using SelroVan.QuestEvents;

/// <summary>
/// Routes game events to the server log and to the third-party helpers. Every server event goes
/// through LogEvent, which forwards to ServerRequest.LogEvent with a null parameter map when there
/// are no parameters.
/// </summary>
public class AnalyticsHelper : SingletonCrossScene<AnalyticsHelper>
{
	public static bool isConnectionLostHandled = false;

	private float _lastLevelStartTime = 0;
    private static int[] _survivalTopologies = new int[] {200, 400, 600, 800, 1000};
    private const int MAX_TAPS_PER_SECOND = 4;
    private float _tapCounterResetTime = 0;
    private int _tapCounter = 0;
    private int _tapCounterForceSend = 0;

    private Dictionary<string, string> _adjustEventsMap = new Dictionary<string, string>();

    private void Awake()
    {
        // StartSession is sent through ServerRequest, so it does not wait for
        // AmplitudeHelper.Init.
        LogEvent("StartSession");
        AmplitudeHelper.Init();
    }
	
	private void Start ()
	{
		// Start covers the scene this object first wakes in, and OnLevelWasLoaded covers later
		// loads, so each scene logs one "Scene:" event.
		OnSceneChange();
	}

    private void OnLevelWasLoaded()
    {
        OnSceneChange();
    }

    public void OnOpenLobbyScreen(string screenName)
    {
        LogEvent("Open_" + screenName);
    }

    public void OnUnitDied(Unit unit)
    {
        // A unit without a server unit has no team, so nothing is logged.
        if (unit == null || unit.GetServerUnit() == null)
        {
            return;
        }

        string eventKey = "LD:" + ApplicationWrapper.loadedLevelName + ":";
        // Team 0 is logged as "Death" and any other team as "Kill", for example "LD:<level>:Kill".
        eventKey += unit.GetServerUnit().team == 0 ? "Death" : "Kill";

        LogEvent(eventKey);
    }

    /// <summary>
    /// account must be non-null. The same parameter map is sent with both the per-level event and
    /// the main or optional event.
    /// </summary>
    public void OnLevelStart(bool isMainMission, SelroVan.GameData.AccountData account)
    {
        Dictionary<string,string> parameters = new Dictionary<string, string>();
        parameters.Add("Level", ApplicationWrapper.loadedLevelName);
        parameters.Add("HeroLevel", account.level.ToString());
        parameters.Add("PlayerArmor", account.selectedArmor.ToString());

        if (account.selectedMates != null)
        {
            for (int i = 0; i < account.selectedMates.Length; i++)
            {
                // Keys are indexed ("Mate0", "Mate1", ...), so they never collide in Add.
                parameters.Add("Mate" + i, account.selectedMates[i].ToString());
            }
        }

        LogEvent("Mission_Start_" + ApplicationWrapper.loadedLevelName, parameters);

        if (isMainMission)
        {
            LogEvent("Mission_Main_Start", parameters);
            GAHelper.OnLevelStart(ApplicationWrapper.loadedLevelName);
        }
        else
        {
            LogEvent("Mission_Optional_Start", parameters);
            GAHelper.OnOptionalLevelStart(Application.loadedLevelName);
        }
    }

    public void OnLevelEnd(bool isMainMission, bool victory, Unit mainHero)
    {
        string eventKey = "LD:" + ApplicationWrapper.loadedLevelName + ":";
        eventKey += victory ? "Victory" : "Defeat";

        Dictionary<string,string> parameters = new Dictionary<string, string>();
        parameters.Add("Level", ApplicationWrapper.loadedLevelName);
        parameters.Add("Victory", victory.ToString());
		
        // All three server events share one map: Mission_End, then Victory or Defeat, then the
        // per-level Mission_End_<level>.
        LogEvent("Mission_End", parameters);
		
		if (victory)
		{
			LogEvent("Victory", parameters);
		}
		else
		{
			LogEvent("Defeat", parameters);
		}
		
        LogEvent("Mission_End_" + ApplicationWrapper.loadedLevelName, parameters);

        // Only main missions reach GA and AppsFlyer.
        if (isMainMission)
        {
            GAHelper.OnLevelEnd(ApplicationWrapper.loadedLevelName, victory);
            AppsFlyerHelper.OnLevelEnd(ApplicationWrapper.loadedLevelName, victory);
        }
    }

    /// <summary>
    /// An abort is reported as a lost PvE mission with no reward and no quest manager.
    /// </summary>
    public void OnLevelAbort(bool isMainMission)
    {
        if (isMainMission)
        {
            GAHelper.OnLevelEnd(ApplicationWrapper.loadedLevelName, false);
            AmplitudeHelper.OnMissionComplete(SelroVan.GameData.AccountData.PlayerRating.PvEMatches, ApplicationWrapper.loadedLevelName, false, null, null);
        }
    }

    /// <summary>
    /// A restart is reported the same way as an abort, as a lost PvE mission.
    /// </summary>
    public void OnLevelRestart(bool isMainMission)
    {
        if (isMainMission)
        {
            GAHelper.OnLevelEnd(ApplicationWrapper.loadedLevelName, false);
            AmplitudeHelper.OnMissionComplete(SelroVan.GameData.AccountData.PlayerRating.PvEMatches, ApplicationWrapper.loadedLevelName, false, null, null);
        }
    }

    public void OnUseRage(int percent)
    {
        Dictionary<string,string> parameters = new Dictionary<string, string>();
        parameters.Add("Percent", percent.ToString());
        LogEvent("UseRage", parameters);
    }

    public void OnUnitHandChangedCheckErrors(Unit unit, string functionName)
    {
        if (unit == null || unit.GetServerUnit() == null || unit.GetHand() == null || string.IsNullOrEmpty(functionName))
        {
            return;
        }

        List<SelroVan.GameData.CardData> hand = unit.GetHand();
        // Only hands of more than 6 cards are logged. Up to 6 cards sends nothing.
        if (hand.Count > 6)
        {
            Dictionary<string,string> parameters = new Dictionary<string, string>();
            parameters.Add("Function", functionName);
            LogEvent("UnitHandOverflow", parameters);
        }
    }

    /// <summary>
    /// details comes from InAppsManager and is dereferenced directly. The server "IAP" event is
    /// always sent, for test purchases and for every store.
    /// </summary>
    public void OnProductPurchased(SelroVan.GameData.InappData.Product pack, bool isTestPurchase)
    {
        Debug.Log("ANALYTICS: log purchase." + (isTestPurchase ? " TEST!" : string.Empty));
        Product serverProduct = pack;

        Dictionary<string,string> parameters = new Dictionary<string, string>();
        var details = InAppsManager.GetProductDetails(pack);
        Debug.Log("product=" + serverProduct + " ,details=" + details + " localPrice=" + details.PriceValue + " ,currencyCode=" + details.CurrencyCode);
        parameters.Add("PackName", details.Sku);
        parameters.Add("PriceValue", details.PriceValue);
        parameters.Add("CurrencyCode", details.CurrencyCode);
        parameters.Add("IsTest", isTestPurchase.ToString());
        string eventName = "IAP";
        LogEvent(eventName, parameters);
		
		// Amazon purchases stop after the server event and reach no third-party service.
		if (Utils.GetPlatformProvider() == SelroVan.GameData.Store.Amazon)
		{
			return;
		}

        var floatValueForAnalytics = 0.0f;
        // Parsed with the device's current culture. An unparsable string is reported as 0.
        if (!float.TryParse(details.PriceValue, out floatValueForAnalytics))
        {
            floatValueForAnalytics = 0.0f;
        }
        
        // Real purchases go to all five services. Test purchases go only to Amplitude, and only
        // when GameParameters.logTestPurchases is nonzero.
        if (!isTestPurchase)
        {
            MATHelper.OnPurchase(details, floatValueForAnalytics);
            GAHelper.OnPurchase(pack, details, floatValueForAnalytics);
            FBHelper.OnPurchase(details, floatValueForAnalytics);
            AppsFlyerHelper.OnPurchase(details, floatValueForAnalytics);
            AmplitudeHelper.OnPurchase(details, floatValueForAnalytics);
        }
        else if (GameParameters.logTestPurchases != 0)
        {
            AmplitudeHelper.OnPurchase(details, floatValueForAnalytics);
        }
    }

    public void OnPurchaseCashConversionPack(ConvertCashRequest.CashConversionPack pack)
    {
        Dictionary<string,string> parameters = new Dictionary<string, string>();
        parameters.Add("Pack", pack.ToString());
        LogEvent("BuyShopPack", parameters);
        GAHelper.OnPurchaseCashConversionPack(pack);
        AmplitudeHelper.OnPurchaseCashConversionPack(pack);
    }

    public void OnUnlockArmor(SelroVan.GameData.AccountData.ArmorType armorType)
    {
        Dictionary<string,string> parameters = new Dictionary<string, string>();
        parameters.Add("Armor", armorType.ToString());
        LogEvent("BuyArmor", parameters);
        AmplitudeHelper.OnUnlockArmor(armorType);
    }

    public void OnUnlcokHeroUpgrade(SelroVan.GameData.AccountData account, SelroVan.GameData.UpgradeData.TargetType targetType, int upgradeIndex)
    {
        Dictionary<string,string> parameters = new Dictionary<string, string>();
        parameters.Add("HeroLevel", account.level.ToString());
        parameters.Add("UpgradeTarget", targetType.ToString());
        parameters.Add("UpgradeSlotIndex", upgradeIndex.ToString());
        LogEvent("BuyArmorHeroUpgrade", parameters);
        AmplitudeHelper.OnUnlockHeroUpgrade(account.level, targetType.ToString(), upgradeIndex);
    }

    public void OnPurchaseInstantMateRest(SelroVan.GameData.AccountData.PlayerUnits mate, int[] price)
    {
        Dictionary<string,string> parameters = new Dictionary<string, string>();
        parameters.Add("Mate", mate.ToString());
        LogEvent("BuyInstantRest", parameters);
        // price needs at least one element. Only price[0] is reported.
        AmplitudeHelper.OnPurchaseInstantMateRest(price[0], mate.ToString());
    }

    public void OnPurchaseSurvivalCooldown(int[] price)
    {
        AmplitudeHelper.OnPurchaseSurvivalCooldown(price[0]);
    }

    public void OnPurchaseMateLevelUp(SelroVan.GameData.AccountData account, SelroVan.GameData.AccountData.Mate mate, int level)
    {
        Dictionary<string,string> parameters = new Dictionary<string, string>();
        parameters.Add("HeroLevel", account.level.ToString());
        parameters.Add("Mate", mate.ToString());
        parameters.Add("MateLevel", level.ToString());
        LogEvent("BuyMateLevelUp", parameters);
        AmplitudeHelper.OnPurchaseMateLevelUp(account, mate);
    }

    public void OnCardCrafted(AccountUtils.CraftLevel craftLevel, bool isEnhancedCraft, bool isSuccess, SelroVan.GameData.CardData.Rarity rarity)
    {
        Dictionary<string,string> parameters = new Dictionary<string, string>();
        parameters.Add("CraftLevel", craftLevel.ToString());
        parameters.Add("UseRune", isEnhancedCraft.ToString());
        parameters.Add("Success", isSuccess.ToString());
        parameters.Add("Rarity", rarity.ToString());
        LogEvent("CraftCard", parameters);
        GAHelper.OnCardCrafted(craftLevel, isEnhancedCraft, isSuccess, rarity);
    }

    public void OnReceiveDailyReward(string rewardString)
    {
        Dictionary<string,string> parameters = new Dictionary<string, string>();
        parameters.Add("Info", rewardString);
        LogEvent("ReceiveDailyReward", parameters);
    }

    public void OnUseReviveRune(QuestEventManager questEventManager)
    {
        // With no quest manager nothing is logged, including the GA call.
        if (questEventManager == null)
        {
            return;
        }

        Dictionary<string,string> parameters = new Dictionary<string, string>();
        bool isSurvivalMode = questEventManager.IsArena();
        if (isSurvivalMode)
        {
            FillCommonParametersForSurvivalModeLog(ref parameters, questEventManager);
            // Survival mode adds the current "ArenaWave" value on top of the common survival
            // parameters.
            int wave = questEventManager.GetGlobalParameterValueByName("ArenaWave");
            parameters.Add("NumWave", wave.ToString());
            LogEvent("SMUseReviveRune", parameters);
        }
        else
        {
            parameters.Add("Level", ApplicationWrapper.loadedLevelName);
            LogEvent("UseReviveRune", parameters);
        }
        GAHelper.OnUseReviveRune(isSurvivalMode);
    }

	/// <summary>
	/// Logs at once with the cached internet status. Unless suppressed, it then rechecks the
	/// connection and logs "ConnectionLostEx" with the measured status.
	/// </summary>
	public void OnConnectionLost(string statusCode, string currentState)
	{
		Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters.Add("IsOnline", DeviceInfo.IsConnectedToInternet().ToString());
		parameters.Add("StatusCode", statusCode);
		parameters.Add("StatusCodeEx", statusCode + ", " + DeviceInfo.IsConnectedToInternet());
		parameters.Add("StatusCodeInternetCodeEx", statusCode + ", " + DeviceInfo.currentInternetStatus);
		parameters.Add("StatusCodeWithState", statusCode + ", " + currentState);
		parameters.Add("StatusCodeSuperEx", statusCode + ", " + DeviceInfo.currentInternetStatus + ", " + DeviceInfo.deviceWakeupFromSleep + ", " + currentState);
		LogEvent("ConnectionLost", parameters);

        if (!isConnectionLostHandled)
        {
            // Read before the coroutine starts, so the follow-up event reports the sleep state as
            // it was when the loss was seen.
            bool isWakeupFromSleep = DeviceInfo.deviceWakeupFromSleep;
            StartCoroutine(DeviceInfo.CheckInternetConnection((status, error) =>
            {
                Dictionary<string, string> parameters2 = new Dictionary<string, string>();
                // Only WiFi or cellular status counts as online.
                bool isOnline = status == DeviceInfo.InternetStatus.InternetByWiFi || status == DeviceInfo.InternetStatus.InternetByCellular;
                parameters2.Add("IsOnline", isOnline.ToString());
                parameters2.Add("StatusCode", statusCode);
                parameters2.Add("StatusCodeEx", statusCode + ", " + isOnline);
                parameters2.Add("StatusCodeInternetCodeEx", statusCode + ", " + status);
                parameters2.Add("StatusCodeWithState", statusCode + ", " + currentState);
                parameters2.Add("StatusCodeSuperEx", statusCode + ", " + status + ", " + isWakeupFromSleep + ", " + currentState);
                LogEvent("ConnectionLostEx", parameters2);
            }));
        }

        // The flag is cleared after every call, so setting it true suppresses the recheck for the
        // next call only.
        isConnectionLostHandled = false;
	}

    public void OnUnsupportedDevice()
    {
        LogEvent("OldDevice");
    }
	
	public void OnGameCenterAuth(bool success)
	{
		if (success)
			LogEvent("GameCenter_Success");
		else
			LogEvent("GameCenter_Failed");
	}

    public void OnFirstIntroStart()
    {
        LogEvent("FirstIntroStart");
    }

    public void OnAppLaunch()
    {
        // A missing key reads as 0, so the very first launch logs First_AppLaunch and later
        // launches log AppLaunch.
        int firstAppLaunch = PlayerPrefs.GetInt("first_app_launch", 0);
        if (firstAppLaunch == 0)
        {
            LogEvent("First_AppLaunch");
            PlayerPrefs.SetInt("first_app_launch", 1);
        }
        else
        {
            LogEvent("AppLaunch");
        }
    }

    public void OnTutorialStart(TutorialManager.TutorialSequence.TutorialIndex tutorialIndex, int sequenceIndex)
    {
        string eventName = "TutorialStart_";
        // Index None means the first mission's scripted sequence, for example sequence 2 gives
        // "TutorialStart_Mission0_2".
        if (tutorialIndex == TutorialManager.TutorialSequence.TutorialIndex.None)
        {
            eventName += "Mission0_" + sequenceIndex;
        }
        else
        {
            eventName += tutorialIndex.ToString();
        }

        LogEvent(eventName);
        GAHelper.OnTutorialStart(eventName);
    }

    public void OnTutorialComplete(TutorialManager.TutorialSequence.TutorialIndex tutorialIndex, int sequenceIndex)
    {
        string tutorialName = string.Empty;
        if (tutorialIndex == TutorialManager.TutorialSequence.TutorialIndex.None)
        {
            tutorialName = "Mission0_" + sequenceIndex;
        }
        else
        {
            tutorialName = tutorialIndex.ToString();
        }

        string eventName = "TutorialComplete_" + tutorialName;

        LogEvent(eventName);
        GAHelper.OnTutorialComplete(eventName);
        // Facebook, AppsFlyer and Amplitude get the bare tutorial name without the
        // "TutorialComplete_" prefix.
        FBHelper.OnTutorialComplete(tutorialName);
        AppsFlyerHelper.OnTutorialComplete(tutorialName);
        AmplitudeHelper.OnTutorialComplete(tutorialName);
    }

    /// <summary>
    /// The key-based overloads send no server event. The completion overload also skips Amplitude.
    /// </summary>
    public void OnTutorialStart(string tutorialKey)
    {
        string eventName = "TutorialStart_" + tutorialKey;

        GAHelper.OnTutorialStart(eventName);
    }

    public void OnTutorialComplete(string tutorialKey)
    {
        string eventName = "TutorialComplete_" + tutorialKey;

        GAHelper.OnTutorialComplete(eventName);
        FBHelper.OnTutorialComplete(tutorialKey);
        AppsFlyerHelper.OnTutorialComplete(tutorialKey);
    }

    public void OnReceiveServerMaintenanceMessage()
    {
        LogEvent("ReceiveServerShotdownMessage");
    }

    public enum SocialNetworks {
        Facebook,
        Twitter,
        RatingPage,
        VK,
        None
    }

    public static void OnOpenSocialNetwork(SocialNetworks network)
    {
        Dictionary<string,string> parameters = new Dictionary<string, string>();
        parameters.Add("NetworkName", network.ToString());
        LogEvent("TapSocial", parameters);
        AmplitudeHelper.OnSocialButtonPress(network);
    }

    public void OnWHAppLink(string platformName)
    {
        // The platform name is part of the event name itself, not a parameter.
        LogEvent("TapWHAppLink: " + platformName);
    }

	public void OnRateUs(MNDialogResult result)
	{
		LogEvent("RateUs", new Dictionary<string, string>(){{ "result", result.ToString() }});
	}

    public void OnAdsEvent(string adsProvider, string eventType)
    {
        Dictionary<string,string> parameters = new Dictionary<string, string>();
        parameters.Add("Provider", adsProvider);
        parameters.Add("Action", eventType);
        string eventName = "ADS";
        LogEvent(eventName, parameters);
    }

	public static void OnShopFolderOpen(ShopScreenUI.Folders folder)
	{
		AmplitudeHelper.OnShopFolderOpen(folder);
	}

	public static void OnSpecialOfferScreenOpen(string offerId)
	{
		AmplitudeHelper.OnSpecialOfferScreenOpen(offerId);
	}

	public static void OnPvPMathcmakingStart()
	{
		AmplitudeHelper.OnPvPMathcmakingStart();
	}

	private void OnSceneChange()
	{
		LogEvent("Scene:" + ApplicationWrapper.loadedLevelName);
		_lastLevelStartTime = Time.time;
	}

    private static void LogEvent(string eventName)
    {
        LogEvent(eventName, null);
    }

    private static void LogEvent(string eventName, Dictionary<string, string> parameters)
    {
        ServerRequest.LogEvent(eventName, parameters);
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        MATHelper.OnApplicationPause(pauseStatus);
    }
	
	public void OnGameVersionUpdate(string lastBuildVersion)
	{
		MATHelper.OnGameVersionUpdate(lastBuildVersion);
	}
	
	public void OnHandleAuthorizationResponse()
	{
		MATHelper.OnHandleAuthorizationResponse();
        AppsFlyerHelper.OnHandleAuthorizationResponse();
        AmplitudeHelper.OnHandleAuthorizationResponse();
	}

    public void OnHeroLevelUp(int level)
    {
        GAHelper.OnHeroLevelUp(level);
        FBHelper.OnLevelAchieved(level);
        AppsFlyerHelper.OnLevelAchieved(level);
        AmplitudeHelper.OnLevelUp();
    }

	public static void OnMissionStart(SelroVan.GameData.AccountData.PlayerRating missionType, string missionName, QuestEventManager questEventManager)
	{
		AmplitudeHelper.OnMissionStart(missionType, missionName, questEventManager);
	}

	public static void StorePvPSearchTime(int deltaTimeInSeconds)
	{
		AmplitudeHelper.StorePvPSearchTime(deltaTimeInSeconds);
	}

    /// <summary>
    /// questEventManager must be non-null. Arena is checked before PvP, so an arena match is always
    /// counted as survival. Survival also logs FinishedSurvivalMode.
    /// </summary>
    public void OnMissionComplete(SelroVan.QuestEvents.QuestEventManager questEventManager, SelroVan.Events.MissionCompletedEvent.Reward reward, int oldPvpRating, string missionName, bool win)
    {
        SelroVan.GameData.AccountData.PlayerRating missionType = SelroVan.GameData.AccountData.PlayerRating.PvEMatches;
        if (questEventManager.IsArena())
        {
            SingletonCrossScene<AnalyticsHelper>.Instance().OnSurvivalModeComplete(questEventManager, reward);
            missionType = SelroVan.GameData.AccountData.PlayerRating.SurvivalMatches;
        }
        else if (ServerRequest.isPvp)
        {
            missionType = SelroVan.GameData.AccountData.PlayerRating.PvPMatches;
        }

		AmplitudeHelper.OnMissionComplete(missionType, missionName, win, reward, questEventManager);
    }

    public static void OnAccountRatingChange(SelroVan.GameData.AccountData.PlayerRating ratingId)
    {
        AmplitudeHelper.OnAccountRatingChange(ratingId);
    }

    public void OnSurvivalModeComplete(SelroVan.QuestEvents.QuestEventManager questEventManager, SelroVan.Events.MissionCompletedEvent.Reward reward)
    {
        Dictionary<string,string> parameters = new Dictionary<string, string>();
        FillCommonParametersForSurvivalModeLog(ref parameters, questEventManager);

        // The wave count is the number of completed challenges, or 0 when the reward or its array
        // is null.
        int waveCount = (reward != null && reward.completedChallenges != null) ? reward.completedChallenges.Length : 0;
        parameters.Add("NumWave", waveCount.ToString());

        string eventName = "FinishedSurvivalMode";
        LogEvent(eventName, parameters);
    }

    /// <summary>
    /// Reads ServerRequest.account, not a passed account, so it must be set before survival events
    /// are logged.
    /// </summary>
    private void FillCommonParametersForSurvivalModeLog(ref Dictionary<string, string> parameters, SelroVan.QuestEvents.QuestEventManager questEventManager)
    {
        parameters.Add("HeroLevel", ServerRequest.account.level.ToString());
        parameters.Add("PlayerArmor", ServerRequest.account.selectedArmor.ToString());
        int selectedMatesCount = 0;
        if (ServerRequest.account.selectedMates != null)
        {
            for (int i = 0; i < ServerRequest.account.selectedMates.Length; i++)
            {
                parameters.Add("Mate" + i, ServerRequest.account.selectedMates[i].ToString());
                ++selectedMatesCount;
            }
        }
        // Pads the mate keys so Mate0 and Mate1 always exist. One mate gives Mate0=<mate>,
        // Mate1=None. With more than two mates, all are added and nothing is padded.
        for (int i = selectedMatesCount; i < 2; i++)
        {
            parameters.Add("Mate" + i, "None");
        }
        int topologyIndex = GetSurvivalTopologyIndex(questEventManager);
        parameters.Add("MapId", topologyIndex.ToString());
    }

    /// <summary>
    /// Maps the "Random" global to a 1-based bucket with inclusive upper bounds
    /// 200/400/600/800/1000. For example, 150 or 200 gives 1, 201 gives 2, 1000 gives 5, and
    /// anything above 1000 gives -1.
    /// </summary>
    public static int GetSurvivalTopologyIndex(SelroVan.QuestEvents.QuestEventManager questEventManager)
    {
        int random = questEventManager.GetGlobalParameterValueByName("Random");

        int topologyIndex = -1;
        for (int i = 0; i < _survivalTopologies.Length; i++)
        {
            if (random <= _survivalTopologies[i])
            {
                topologyIndex = i + 1;
                break;
            }
        }
        return topologyIndex;
    }

    public static void OnPurchaseNecronsUnlockForCredits(int price)
    {
        AmplitudeHelper.OnPurchaseNecronsUnlockForCredits(price);
    }

	public static void OnAccountChargeCash(int[] cashAmount, AccountUtils.CashOperationType? operationType)
	{
		AmplitudeHelper.OnAccountChargeCash(cashAmount, operationType);
	}
	
	public static void OnAccountBoughtCash(int[] cashAmount, bool isTestPurchase)
	{
		AmplitudeHelper.OnAccountBoughtCash(cashAmount, isTestPurchase);
	}
}
