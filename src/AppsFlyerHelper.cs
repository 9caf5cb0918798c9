/*
 * Sends purchase, final-tutorial, level and mission-win events to AppsFlyer through static methods
 * that share one lazy initialisation. Init sets the dev key and app ID once, guarded by _isInited,
 * and sets the customer user ID only if an account ID is already known. CheckUserAccount copies
 * the server account ID on the first authorization that finds an account and then calls Init.
 * Every tracking path calls Init first, so the user ID reaches the SDK only if authorization comes
 * before the first event.
 */
using UnityEngine;
using System.Collections.Generic;
using SelroVan;
using SelroVan.Operations;

using OnePF;

public class AppsFlyerHelper
{
    private const string _devKey = "YOUR_APPSFLYER_DEV_KEY";
    private const string _iosAppId = "YOUR_IOS_APP_ID";
    private const string _androidAppId = "YOUR_ANDROID_APP_ID";

    /// <summary>
    /// Stays empty until an authorization finds an account; once filled, CheckUserAccount stops
    /// reading the account.
    /// </summary>
    private static string _accountId = string.Empty;
    private static bool _isInited = false;

    /// <summary>
    /// Levels whose win sends a mission-complete event, matched in OnLevelEnd by exact string
    /// equality.
    /// </summary>
    private static string[] _keyLevels = new string[] {"1_01_jungle", "1_03_jungle", "4_01_temple"};
    
    private static bool CheckUserAccount(bool startMeasuring = true)
    {
        if (ServerRequest.account != null && _accountId.Length == 0)
        {
            _accountId = ServerRequest.account.id.ToString();
            Init();
        }
        return _accountId.Length > 0;
    }

    public static void OnHandleAuthorizationResponse()
    {
        CheckUserAccount(true);
    }

    public static void Init()
    {
        if (_isInited)
        {
            return;
        }

        if (_accountId.Length > 0)
        {
            AppsFlyer.setCustomerUserID(_accountId);
        }

        AppsFlyer.setAppsFlyerKey(_devKey);
        AppsFlyer.setAppID(_androidAppId);

        _isInited = true;
    }

    public static void OnPurchase(SkuDetails details, float floatPrice)
    {
        Init();
        AppsFlyer.setCurrencyCode(details.CurrencyCode);
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("af_content_id", details.Sku);
        eventValues.Add("af_currency", details.CurrencyCode);
        // Invariant culture keeps a dot as the decimal separator, for example 4.99 is sent as
        // "4.99" and not "4,99".
        eventValues.Add("af_revenue", floatPrice.ToString(System.Globalization.CultureInfo.InvariantCulture)); 
        eventValues.Add("af_quantity", 1.ToString());
        AppsFlyer.trackRichEvent("af_purchase", eventValues);
    }

    public static void OnTutorialComplete(string tutorialId)
    {
        Init();
        // Only the last tutorial is reported, but Init has already run even when the method
        // returns here.
        if (!Utils.IsTheLastTutorial(tutorialId))
        {
            return;
        }

        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("af_tutorial_id", tutorialId);
        eventValues.Add("af_revenue", 0.ToString());
        AppsFlyer.trackRichEvent("af_tutorial_complete", eventValues);
    }
    
    public static void OnLevelAchieved(int level)
    {
        Init();
        Dictionary<string, string> eventValues = new Dictionary<string, string>();
        eventValues.Add("af_level", level.ToString());
        eventValues.Add("af_revenue", 0.ToString());
        AppsFlyer.trackRichEvent("af_level_achieved", eventValues);
    }

    public static void OnLevelEnd(string levelName, bool victory)
    {
        if (!victory)
        {
            return;
        }

        // Break stops at the first match, so a win sends at most one event.
        for (int i = 0; i < _keyLevels.Length; i++)
        {
            if (levelName == _keyLevels[i])
            {
                Init();
                Dictionary<string, string> eventValues = new Dictionary<string, string>();
                eventValues.Add("af_mission_id", levelName);
                eventValues.Add("af_revenue", 0.ToString());
                AppsFlyer.trackRichEvent("af_mission_complete", eventValues);
                break;
            }
        }
    }
}
