// Stand-in for the Chartboost Unity SDK (ChartboostSDK): the interstitials AdsHelper shows. An
// interstitial shows and is dismissed at once.
using System;
using UnityEngine;

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation("Default");

        private readonly string name;

        private CBLocation(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public static class Chartboost
    {
        public static event Action<CBLocation> didDismissInterstitial;

        public static void showInterstitial(CBLocation location)
        {
            // Dismissal is raised inside this call; the SDK raises it only once the player closes
            // the ad.
            Debug.Log("Chartboost: interstitial at " + location + " shown and dismissed");
            Action<CBLocation> dismissed = didDismissInterstitial;
            if (dismissed != null)
            {
                dismissed(location);
            }
        }
    }
}
