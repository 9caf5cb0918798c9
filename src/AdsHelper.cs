/*
 * Runs three ad flows through the server and two ad SDKs. For rewarded video, the server is asked
 * whether videos remain; if so, a Fyber video is requested and started once available. A video
 * closed after finishing then triggers a server call, and the cash it returns is granted, saved
 * and shown. For interstitials, the server decides on each level exit whether to show a Chartboost
 * interstitial, subject also to a minimum period, and a flag stays set until dismissal. The offer
 * wall is requested from Fyber directly.
 */
using UnityEngine;
using ChartboostSDK;
using FyberPlugin;
using SelroVan.Operations;

public class AdsHelper : SingletonCrossScene<AdsHelper>
{
    private const string FYBER = "Fyber";
    private const string CHARTBOOST = "Chartboost";

    private bool _isInterstitialActive;
    /// <summary>
    /// -1 means no interstitial has been shown through OnPlayerExitsLevel yet, so the first one
    /// skips the period check.
    /// </summary>
    private float _lastInterstitialTime = -1f;

    public bool IsInterstitialActive()
    {
        return _isInterstitialActive;
    }

    public void ShowRewardedVideo()
    {
        ServerRequest.RequestRewardedVideo(OnRewardedVideoResponse);
    }

    public void ShowRewardedAds()
    {
        ShowRewardedVideo();
    }

    public void ShowSPAds()
    {
        RequestFyberAd(false);
    }

    public void ShowCBAds()
    {
        _isInterstitialActive = true;
        SingletonCrossScene<AnalyticsHelper>.Instance().OnAdsEvent(CHARTBOOST, "Interstitial");
        Chartboost.didDismissInterstitial += OnInterstitialDismissed;
        Chartboost.showInterstitial(CBLocation.Default);
    }

    public void OnPlayerExitsLevel(bool isPvp, bool victory)
    {
        ServerRequest.RequestADV(isPvp, victory, OnADVResponse);
    }

    private void OnADVResponse(AbstractResponse response)
    {
        ReceiveADVResponse adv = response as ReceiveADVResponse;
        // Nothing is shown when the server declines or the period has not passed: last shown at
        // 100 s with a 60 s period, an exit at 130 s shows nothing.
        if (adv == null || !adv.show ||
            (_lastInterstitialTime >= 0f && Time.realtimeSinceStartup - _lastInterstitialTime < adv.minADVPeriodSeconds))
        {
            return;
        }
        // Only this path records the time, so a direct ShowCBAds call is neither throttled nor
        // restarts the period.
        _lastInterstitialTime = Time.realtimeSinceStartup;
        ShowCBAds();
    }

    private void OnInterstitialDismissed(CBLocation location)
    {
        // The handler removes itself, so each ShowCBAds call is paired with one dismissal.
        Chartboost.didDismissInterstitial -= OnInterstitialDismissed;
        _isInterstitialActive = false;
    }

    private void OnRewardedVideoResponse(AbstractResponse response)
    {
        RewardedVideoResponse videos = response as RewardedVideoResponse;
        if (videos != null && videos.videosAvailableToWatch > 0)
        {
            RequestFyberAd(true);
        }
    }

    private void RequestFyberAd(bool rewardedVideo)
    {
        SingletonCrossScene<AnalyticsHelper>.Instance().OnAdsEvent(FYBER, rewardedVideo ? "RewardedVideo" : "OfferWall");
        FyberCallback.AdAvailable += OnFyberAdAvailable;
        FyberCallback.AdFinished += OnFyberAdFinished;
        if (rewardedVideo)
        {
            RewardedVideoRequester.Create().Request();
        }
        else
        {
            OfferWallRequester.Create().Request();
        }
    }

    private void OnFyberAdAvailable(Ad ad)
    {
        FyberCallback.AdAvailable -= OnFyberAdAvailable;
        ad.Start();
    }

    private void OnFyberAdFinished(AdResult result)
    {
        FyberCallback.AdFinished -= OnFyberAdFinished;
        // Offer wall results and videos closed early grant nothing; only a rewarded video closed
        // with status OK and message CLOSE_FINISHED asks the server for the reward.
        if (result.AdFormat == AdFormat.REWARDED_VIDEO && result.Status == AdStatus.OK && result.Message == "CLOSE_FINISHED")
        {
            ServerRequest.RequestRewardedVideoWatched(OnRewardedVideoWatched);
        }
    }

    private void OnRewardedVideoWatched(AbstractResponse response)
    {
        RewardedVideoResponse watched = response as RewardedVideoResponse;
        if (watched == null || watched.cash == null)
        {
            return;
        }
        GameUtils.CashAndCardsReward reward = new GameUtils.CashAndCardsReward { cash = watched.cash };
        AccountUtils.GrantReward(ServerRequest.account, reward);
        Utils.SaveAccount();
        SingletonOneScene<RewardsScreenUI>.Instance().Show(reward);
    }
}
