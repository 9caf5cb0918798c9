/*
 * Sends game analytics to the Amplitude SDK: account-level user properties, gameplay and shop
 * events, social shares, credit spending and purchase revenue. After authorization,
 * CheckUserAccount sets the user id once per process and pushes every AccountProperty; later
 * rating changes and level-ups refresh only the properties they affect. A social share is parked
 * in PlayerPrefs and logged on the next authorization or when the app regains focus. Bought
 * credits accumulate in PlayerPrefs and are drawn down by spending, so Credits_Spend is logged
 * only while some bought credits remain. A purchase starts a coroutine on the singleton instance
 * that fetches an exchange rate to USD before revenue is logged; the purchase is kept in instance
 * fields between those two steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using SelroVan.GameData;
using SelroVan.QuestEvents;

public class AmplitudeHelper : SingletonCrossScene<AmplitudeHelper>
{
    /// <summary>
    /// CheckUserAccount walks the values 0 to Count-1 by casting ints, so Count must stay last, and
    /// a value added without a matching case in UpdateAccountProperty sends nothing.
    /// </summary>
    public enum AccountProperty
    {
        Purchases = 0,
        Level,
        PvPLeague,
        PvEProgress,
        SurvivalProgress,
        PvPMatches,
        PvEMatches,
        SurvivalMatches,
        
        /// <summary>
        /// Loop bound only; it has no case in UpdateAccountProperty.
        /// </summary>
        Count
    }

	/// <summary>
	/// Hold the latest purchase until the exchange rate arrives; each OnPurchase replaces them, and
	/// OnCurrencyConverterResponse reads them afterwards.
	/// </summary>
	private OnePF.SkuDetails _purchaseDetails = null;
    private float _floatPrice;

	public AmplitudeHelper() {
		
	}
	
	/// <summary>
	/// Stays empty until an account is seen; once set, the user id and starting properties count as
	/// sent, and setup is skipped for the rest of the process.
	/// </summary>
	static string accountId = string.Empty;
	/// <summary>
	/// Returns true once a user id is registered; the setup branch runs only on the first call that
	/// finds an account.
	/// </summary>
	static bool CheckUserAccount() {
		
		AccountData account = ServerRequest.account;
		
		if (account != null && accountId.Length == 0) {
			accountId = ServerRequest.account.id.ToString();
			
			Amplitude amplitude = Amplitude.Instance;
			amplitude.setUserId(accountId);
			// A set-once property keeps the first value Amplitude received, so later calls do not
			// change the cohort.
			amplitude.setOnceUserProperty("cohort_day", account.registrationDate);
            
            for (int i = 0; i < (int)AccountProperty.Count; ++i)
            {
                AmplitudeHelper.UpdateAccountProperty((AccountProperty)i);
            }
		}
		
		return accountId.Length > 0;
	}
    
    
    /// <summary>
    /// Reads the current account on every call, so values are fresh; with no account nothing is
    /// sent.
    /// </summary>
    public static void UpdateAccountProperty(AccountProperty prop)
    {
        AccountData account = ServerRequest.account;
        if (account == null)
        {
            return;
        }

        Amplitude amplitude = Amplitude.Instance;

        switch (prop)
        {
            case AccountProperty.Level:
                amplitude.setUserProperty("level", account.level);
                break;

            case AccountProperty.Purchases:
                amplitude.setUserProperty("count_purchases", account.paymentsCount);
                Debug.Log("COUNT_PURCHASES ===== " + account.paymentsCount);
                break;

            case AccountProperty.PvEMatches:
                amplitude.setUserProperty("pve_matches", AccountUtils.GetAccountRating(account, AccountData.PlayerRating.PvEMatches));
                break;

            case AccountProperty.PvEProgress:
                // Sends the scene name of the last mission; if the lookup yields null, the
                // property is left unchanged.
                int lastMissionId = Utils.FindLastMission(account);
                MissionData lastMission = MissionsDB.Get(lastMissionId);
                if (lastMission != null)
                {
                    amplitude.setUserProperty("pve_progress", lastMission.sceneName);
                }
                break;

            case AccountProperty.PvPLeague:
                amplitude.setUserProperty("pvp_league", account.GetPvpGroup().groupIndex);
                break;

            case AccountProperty.PvPMatches:
                amplitude.setUserProperty("pvp_matches", AccountUtils.GetAccountRating(account, AccountData.PlayerRating.PvPMatches));
                break;

            case AccountProperty.SurvivalMatches:
                amplitude.setUserProperty("sm_matches", AccountUtils.GetAccountRating(account, AccountData.PlayerRating.SurvivalMatches));
                break;

            case AccountProperty.SurvivalProgress:
                amplitude.setUserProperty("sm_progress", AccountUtils.GetAccountRating(account, AccountData.PlayerRating.SurvivalMaxWave));
                break;

        }

    }


    /// <summary>
    /// A PvE match can also move PvE progress, and a PvP match can change the league, so both
    /// properties are refreshed; ratings not listed here send nothing.
    /// </summary>
    public static void OnAccountRatingChange(AccountData.PlayerRating ratingId)
    {
        if (ratingId == AccountData.PlayerRating.PvEMatches)
        {
            UpdateAccountProperty(AccountProperty.PvEMatches);
            UpdateAccountProperty(AccountProperty.PvEProgress);
        }
        else if (ratingId == AccountData.PlayerRating.PvPMatches)
        {
            UpdateAccountProperty(AccountProperty.PvPMatches);
            UpdateAccountProperty(AccountProperty.PvPLeague);
        }
        else if (ratingId == AccountData.PlayerRating.SurvivalMatches)
        {
            UpdateAccountProperty(AccountProperty.SurvivalMatches);
        }
        else if (ratingId == AccountData.PlayerRating.SurvivalMaxWave)
        {
            UpdateAccountProperty(AccountProperty.SurvivalProgress);
        }
    }
	
	public static void Init() {
        
		Amplitude amplitude = Amplitude.Instance;
		amplitude.trackSessionEvents(true);
		amplitude.logging = true;
	    amplitude.init("YOUR_AMPLITUDE_API_KEY");
        
	}

    /// <summary>
    /// Static methods cannot start coroutines, so the singleton instance hosts Convert; revenue is
    /// logged later, when the rate request finishes.
    /// </summary>
    public static void OnPurchase(OnePF.SkuDetails details, float floatPrice)
    {
        AmplitudeHelper amp = AmplitudeHelper.Instance();
        amp._purchaseDetails = details;
        amp._floatPrice = floatPrice;
        amp.StartCoroutine(amp.Convert(details.CurrencyCode, "USD"));
    }

    public static void TestConvert()
    {
        AmplitudeHelper amp = AmplitudeHelper.Instance();
        amp.StartCoroutine(amp.Convert("RUB", "USD"));
    }

	
	/// <summary>
	/// Registers the user and then flushes any share that was stored before authorization.
	/// </summary>
	public static void OnHandleAuthorizationResponse() {
		CheckUserAccount();
        CheckForSocialEvents();
        
	}
    
    public static void OnTutorialComplete(string tutorialId)
    {
        AmplitudeHelper.LogEvent("Tutorial", "step_name", tutorialId);
    }

    public static void OnShopFolderOpen(ShopScreenUI.Folders folder)
    {
        AmplitudeHelper.LogEvent("Shop_Visit", "type", folder.ToString());
    }

    public static void OnSpecialOfferScreenOpen(string offerId)
    {
        AmplitudeHelper.LogEvent("Offer_Open", "id", offerId);
    }

    /// <summary>
    /// Only these three networks store a share; any other value records nothing.
    /// </summary>
    public static void OnSocialButtonPress(AnalyticsHelper.SocialNetworks socialNetwork)
    {
        switch (socialNetwork)
        {
            case AnalyticsHelper.SocialNetworks.Facebook:
                StoreDelayedSocialShareEvent("fb");
                break;

            case AnalyticsHelper.SocialNetworks.Twitter:
                StoreDelayedSocialShareEvent("tw");
                break;
                
            case AnalyticsHelper.SocialNetworks.VK:
                StoreDelayedSocialShareEvent("vk");
                break;
        }
    }

    /// <summary>
    /// Returning to the app after sharing brings it back into focus, which logs the pending share;
    /// losing focus does nothing.
    /// </summary>
    public void OnApplicationFocus(bool focused)
    {
        if (!focused)
        {
            return;
        }

        CheckForSocialEvents();
    }


    /// <summary>
    /// Storing an empty string clears the pending share.
    /// </summary>
    static void StoreDelayedSocialShareEvent(string socialId)
    {
        PlayerPrefs.SetString("Social_Share", socialId);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The stored share is cleared right after logging, so each share is logged once.
    /// </summary>
    static void CheckForSocialEvents()
    {
        string socialId = PlayerPrefs.GetString("Social_Share", string.Empty);
        if (socialId.Length > 0)
        {
            AmplitudeHelper.LogEvent("Social_Share", "type", socialId);
            StoreDelayedSocialShareEvent(string.Empty);
        }
    }

    /// <summary>
    /// The property is refreshed before the event so both carry the new level.
    /// </summary>
    public static void OnLevelUp()
    {
        AmplitudeHelper.UpdateAccountProperty(AccountProperty.Level);
        AmplitudeHelper.LogEvent("Level_Up", "level", ServerRequest.account.level);
    }

    public static void OnMissionStart(AccountData.PlayerRating missionType, string missionName, QuestEventManager questEventManager)
    {
        AmplitudeHelper.OnMission(missionType, missionName, questEventManager, true);
    }


    public static void OnMissionComplete(AccountData.PlayerRating missionType, string missionName, bool win, SelroVan.Events.MissionCompletedEvent.Reward reward, QuestEventManager questEventManager)
    {
        AmplitudeHelper.OnMission(missionType, missionName, questEventManager, false, win, reward);
    }


    /// <summary>
    /// The event name is a mode prefix plus a phase: a PvE mission ending gives "PVE_Complete", a
    /// survival start outside PvP gives "SM_Start", and a start while isPvp gives
    /// "matchmaking_done" after the prefix. Other mission types get no prefix, for example just
    /// "Start".
    /// </summary>
    public static void OnMission(AccountData.PlayerRating missionType, string missionName, QuestEventManager questEventManager, bool start, bool win = false, SelroVan.Events.MissionCompletedEvent.Reward reward = null)
    {
        Dictionary<string, object> evtProperties = new Dictionary<string, object>();

        AccountData account = ServerRequest.account;
        evtProperties.Add("armour", account.selectedArmor.ToString());

        if (account.selectedMates != null)
        {
            // Two mate slots are always written once selectedMates exists: with one mate selected,
            // mate1 and mate1level hold its data, while mate2 is "None" and mate2level is 0. A
            // null array adds no mate keys.
            for (int mateIndex = 0; mateIndex < 2; ++mateIndex)
            {
                string evtKey = "mate" + (mateIndex + 1).ToString();
                evtProperties.Add(evtKey, (mateIndex < account.selectedMates.Length) ? account.selectedMates[mateIndex].ToString() : "None");
                evtProperties.Add(evtKey + "level", (mateIndex < account.selectedMates.Length) ? ServerRequest.account.GetMateData(account.selectedMates[mateIndex]).level : 0);
            }
        }
        
        string suffix = string.Empty;
        if (missionType == AccountData.PlayerRating.PvEMatches || missionType == AccountData.PlayerRating.PvPMatches)
        {
            suffix = (missionType == AccountData.PlayerRating.PvEMatches) ? "PVE_" : "PVP_";
            evtProperties.Add("level_name", missionName);

            if (!start)
            {
                // PvE takes the caller's win flag; PvP counts as a win only when the reward raised
                // the rating, so a null reward counts as a loss.
                bool iswin = (missionType == AccountData.PlayerRating.PvEMatches) ? win : reward != null && reward.ratingChange > 0;
                evtProperties.Add("result", iswin);
            }
        }
        else if (missionType == AccountData.PlayerRating.SurvivalMatches)
        {
            suffix = "SM_";
            evtProperties.Add("map_name", AnalyticsHelper.GetSurvivalTopologyIndex(questEventManager).ToString());

            if (!start)
            {
                // Wave number is completed challenges plus one: three completed challenges log
                // wave 4, and a missing reward or list logs 1.
                evtProperties.Add("wave_num", (reward != null && reward.completedChallenges != null) ? reward.completedChallenges.Length + 1 : 1);
            }
        }

        string suffix2 = start ? ((ServerRequest.isPvp) ? "matchmaking_done" : "Start") : "Complete";

        suffix += suffix2;
        
        // Uses the last value given to StorePvPSearchTime, which stays in place until it is
        // replaced, or 0 if none was stored.
        if (ServerRequest.isPvp && start)
        {
            evtProperties.Add("matchmaking_time", _PvPSearchTimeInSeconds);
        }

        Amplitude.Instance.logEvent(suffix, evtProperties);
    }

    private static int _PvPSearchTimeInSeconds = 0;
    public static void StorePvPSearchTime(int deltaTimeInSeconds)
    {
        _PvPSearchTimeInSeconds = deltaTimeInSeconds;
    }

    public static void OnPvPMathcmakingStart()
    {
        Amplitude.Instance.logEvent("PVP_matchmaking_start");
    }

    /// <summary>
    /// Wraps a single key/value pair into the property dictionary that logEvent expects.
    /// </summary>
    private static void LogEvent(string eventId, string parameterId, object value)
    {
        Dictionary<string, object> evtProperties = new Dictionary<string, object>();
        evtProperties.Add(parameterId, value);
        Amplitude.Instance.logEvent(eventId, evtProperties);
    }



    public static void OnPurchaseCashConversionPack(SelroVan.Operations.ConvertCashRequest.CashConversionPack pack)
    {
    }
	
	public static void OnPurchaseInstantMateRest(int price, string mate) {
	}

    public static void OnPurchaseSurvivalCooldown(int price)
    {
    }
	
	public static void OnPurchaseMateLevelUp(AccountData account, AccountData.Mate mate) {
	}
	
	public static void OnUnlockHeroUpgrade(int accountLevel, string armor, int upgradeIndex) {
	}
	
	public static void OnUnlockArmor(AccountData.ArmorType armorType) {
	}
	
	public static void OnPurchaseNecronsUnlockForCredits(int price) {
	}
    
    
    
    /// <summary>
    /// cashAmount[0] is the credit amount; a missing operation type or a non-positive amount logs
    /// nothing. For ConvertCash, the label comes from the first non-zero slot checked in the order
    /// 4, 3, 2, so the array needs at least five entries.
    /// </summary>
    public static void OnAccountChargeCash(int[] cashAmount, AccountUtils.CashOperationType? operationType)
    {
        if (!operationType.HasValue)
        {
            return;
        }

        if (cashAmount[0] <= 0)
        {
            return;
        }
        
        string logOperationType = string.Empty;
        // Example: [50,0,0,2,0] skips slot 4 and labels slot 3 as "craft_runes"; if all three
        // slots are zero, the label stays empty and only an error is written.
        if (operationType == AccountUtils.CashOperationType.ConvertCash && operationType.HasValue)
        {
            if (cashAmount[4] != 0)
            {
                logOperationType = "boosters";
            }
            else if (cashAmount[3] != 0)
            {
                logOperationType = "craft_runes";
            }
            else if (cashAmount[2] != 0)
            {
                logOperationType = "revive_runes";
            }
        }
        else
        {
            logOperationType = operationType.ToString();
        }

        if (logOperationType.Length > 0)
        {
            OnCreditsSpend(cashAmount[0], logOperationType);
        }
        else
        {
            Debug.LogError("Unknown cash operation!");
        }
    }

    /// <summary>
    /// Test purchases are counted only when GameParameters.logTestPurchases is non-zero.
    /// </summary>
    public static void OnAccountBoughtCash(int[] cash, bool isTestPurchase)
    {
        int bought = cash[0];
        if (bought <= 0 || (isTestPurchase && GameParameters.logTestPurchases == 0))
        {
            return;
        }

        // Adds to the running total kept across sessions in PlayerPrefs.
        int creditsCount = GetBoughtCredits() + bought;
        StoreBoughtCredits(creditsCount);
    }

    const string BOUGHT_CREDITS_PREF_KEY = "cr_bought";
    static int GetBoughtCredits()
    {
        return PlayerPrefs.GetInt(BOUGHT_CREDITS_PREF_KEY, 0);
    }

    static void StoreBoughtCredits(int value)
    {
        PlayerPrefs.SetInt(BOUGHT_CREDITS_PREF_KEY, value);
    }

    

    /// <summary>
    /// Spending is reported only while bought credits remain, and the stored total is floored at
    /// zero: with 30 bought and 50 spent, 0 is stored and the event still reports 50 credits.
    /// </summary>
    static void OnCreditsSpend(int value, string itemType)
    {
        int boughtCreditsCount = GetBoughtCredits();
        
        if (boughtCreditsCount <= 0)
        {
            return;
        }

        int creditsCount = boughtCreditsCount - value;
        if (creditsCount < 0)
        {
            creditsCount = 0;
        }
        StoreBoughtCredits(creditsCount);
        Debug.Log("CR: " + creditsCount);
        Dictionary<string, object> evtProperties = new Dictionary<string, object>();
        evtProperties.Add("credits", value);
        evtProperties.Add("item", itemType);
        Amplitude.Instance.logEvent("Credits_Spend", evtProperties);
    }



    /// <summary>
    /// Revenue is quantity 1 at local price times rate; a price of 99 at a rate of 0.015 logs
    /// 1.485. The purchase-count property is refreshed at the same time.
    /// </summary>
    private void OnCurrencyConverterResponse(float currencyRate)
    {
        if (_purchaseDetails != null)
        {
            UpdateAccountProperty(AccountProperty.Purchases);
            Amplitude.Instance.logRevenue(_purchaseDetails.Sku, 1, (double)(_floatPrice * currencyRate));
        }
    }

    /// <summary>
    /// Builds a pair key such as "RUB_USD", requests the rate, and reads the float stored under
    /// that same key in the JSON reply.
    /// </summary>
    private IEnumerator Convert(string currencyFrom, string currencyTo)
    {
        string currencyString = string.Format("{0}_{1}", currencyFrom, currencyTo);
        string downloadUrl = string.Format("https://free.currencyconverterapi.com/api/v4/convert?q={0}&compact=ultra", currencyString);
        
        WWW www = new WWW(downloadUrl);
        // Suspends the coroutine until the download completes, successfully or not.
        yield return www;

        // If the request fails, the rate stays 0 and is still passed on, so revenue is logged as
        // 0.
        float currencyRate = 0;
        if (www.error == null)
        {
            OnePF.JSON j = new OnePF.JSON(www.text);
            currencyRate = (float)j.ToFloat(currencyString);
        }
        else
        {
            Debug.Log(www.error);
        } 

        OnCurrencyConverterResponse(currencyRate);
    }
	
	
}
