/*
 * Reports sessions and purchases to the MAT SDK, which is set up lazily once a server account is
 * available. The first CheckUserAccount call that finds an account initialises the SDK, sets the
 * user IDs and the existing-user flag, and optionally measures a session; later calls only report
 * whether an account ID is held. OnGameVersionUpdate must run before that setup for the
 * existing-user flag to reach the SDK.
 */
using UnityEngine;
using SelroVan.Operations;

using OnePF;

public class MATHelper
{
    private static string MAT_ADVERTISER_ID     = "YOUR_MAT_ADVERTISER_ID";
    private static string MAT_CONVERSION_KEY    = "YOUR_MAT_CONVERSION_KEY";
    private static string MAT_PACKAGE_NAME      = "YOUR_PACKAGE_NAME";
	private static string VERSION_WITHOUT_MAT   = "1.1.2";

	private static string accountId = string.Empty;
	private static bool oldUser;

	private static bool CheckUserAccount(bool startMeasuring = true)
	{
		if (ServerRequest.account != null && accountId.Length == 0)
		{
			accountId = ServerRequest.account.id.ToString();
			
			MATSDK.MATBinding.Init(MAT_ADVERTISER_ID, MAT_CONVERSION_KEY);
			MATSDK.MATBinding.SetAllowDuplicates(false);
			MATSDK.MATBinding.SetDebugMode(false);
			
            MATSDK.MATBinding.SetUserId(accountId);
            
            MATSDK.MATBinding.SetExistingUser(oldUser);
            
			if (UnityEngine.Social.localUser != null)
			{
				string providerUserId = UnityEngine.Social.localUser.id;
				MATSDK.MATBinding.SetGoogleUserId(providerUserId);
			}
            
			if (startMeasuring)
			{
				MATSDK.MATBinding.MeasureSession();
			}
		}
		return accountId.Length > 0;
	}

	public static void OnHandleAuthorizationResponse()
	{
		CheckUserAccount(true);
	}
	
	public static void OnApplicationPause(bool pauseStatus)
	{
		// Passing false keeps a setup that happens here from measuring a session, so the following
		// line measures it only once.
		if (!pauseStatus && CheckUserAccount(false))
		{
			MATSDK.MATBinding.MeasureSession();
		}
	}

	public static void OnGameVersionUpdate(string lastBuildVersion)
	{
		// Only an exact match sets oldUser; any other previous build leaves it false.
		if(lastBuildVersion == VERSION_WITHOUT_MAT)
		{
			oldUser = true;
		}
	}

	public static void OnPurchase(SkuDetails details, float floatPrice)
	{
		if (!CheckUserAccount(true))
		{
			return;
		}

		MATSDK.MATEvent matEvent = new MATSDK.MATEvent("purchase");
		// A single item with quantity 1, so its unit price and revenue both equal floatPrice.
		MATSDK.MATItem[] matEventItems = new[]
		{ 
			new MATSDK.MATItem
			{
				name = details.Sku,
				quantity = 1, 
				unitPrice = floatPrice, 
				revenue = floatPrice
			}
		};
		matEvent.eventItems = matEventItems;
		matEvent.revenue = floatPrice;
		matEvent.currencyCode = details.CurrencyCode;
		matEvent.advertiserRefId = MAT_ADVERTISER_ID;   
		MATSDK.MATBinding.MeasureEvent(matEvent);
	}
}
