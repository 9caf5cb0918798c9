/*
 * Logs purchases, final tutorial completion and level achievements to Facebook App Events through
 * static calls.
 */
using UnityEngine;
using System.Collections.Generic;
using SelroVan;
using SelroVan.Operations;

using OnePF;

public class FBHelper
{
	public static void OnPurchase(SkuDetails details, float floatPrice)
	{
		var parameters = new Dictionary<string, object>();
		parameters["item"] = details.Sku;
		FB.AppEvents.LogPurchase(floatPrice, details.CurrencyCode, parameters);
	}

	public static void OnTutorialComplete(string tutorialId)
	{
		if (!Utils.IsTheLastTutorial(tutorialId))
		{
			return;
		}

		var parameters = new Dictionary<string, object>();
		parameters["id"] = tutorialId;
		// Skipped while FB.IsInitialized is false.
		if (FB.IsInitialized)
		{
			FB.AppEvents.LogEvent ("fb_mobile_tutorial_completion", (float)1, parameters);
		}
	}
	
	public static void OnLevelAchieved(int level)
	{
		if (FB.IsInitialized)
		{
			// The level number is sent as the event's numeric value, converted to float.
			FB.AppEvents.LogEvent ("fb_mobile_level_achieved", level);
		}
	}
}
