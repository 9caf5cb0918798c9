using UnityEngine;

/// <summary>
/// Advertising. This build has no ad network: no ad is ever shown, so no interstitial is on
/// screen and the game simply goes on.
/// </summary>
public class AdsHelper : SingletonCrossScene<AdsHelper>
{
    private bool _isInterstitialActive;
    private int _levelsPlayed;

    /// <summary>
    /// Whether a full-screen ad covers the game now (the back button and dialogs wait for it).
    /// </summary>
    public bool IsInterstitialActive()
    {
        return _isInterstitialActive;
    }

    public void ShowRewardedVideo()
    {
        ReportNotShown("rewarded video");
    }

    public void ShowRewardedAds()
    {
        ReportNotShown("rewarded ad");
    }

    public void ShowSPAds()
    {
        ReportNotShown("offer wall");
    }

    public void ShowCBAds()
    {
        ReportNotShown("interstitial");
    }

    /// <summary>
    /// Counts the levels played; an interstitial would be offered between levels.
    /// </summary>
    public void OnPlayerExitsLevel(bool isPvp, bool victory)
    {
        _levelsPlayed++;
        Debug.Log("Level " + _levelsPlayed + " left (pvp: " + isPvp + ", victory: " + victory + ")");
        ReportNotShown("interstitial");
    }

    private void ReportNotShown(string adType)
    {
        _isInterstitialActive = false;
        Debug.Log("Ads: no " + adType + " to show");
    }
}
