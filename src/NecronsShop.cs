/*
 * Decides whether two store offers, noob and veteran, are available, based on the account's
 * campaign progress and a configured end day, and drives a lobby countdown timer and a sale-time
 * label from that. The two availability flags are recomputed by UpdateAvailability when _isDirty
 * is set; the noob offer's time check runs on every query. Static helpers classify info event ids
 * by prefix and decide whether such an event should be shown.
 */
using System;
using SelroVan.GameData;

public class NecronsShop : SingletonOneScene<NecronsShop>
{
    public ShopSaleLeftTime saleLeftTime;
    public UITimer lobbyTimer;

    private SelroVan.GameData.AccountData _account;
    private bool _isNoobShopAvailable;
    private bool _isVeteranShopAvailable;

    /// <summary>
    /// Starts true so the first query computes availability.
    /// </summary>
    private bool _isDirty = true;

    public void SetDirty()
    {
        _isDirty = true;
    }

    public void UpdateLobbyButton()
    {
        if (lobbyTimer == null)
        {
            return;
        }
        
        // Marks the flags stale so the queries below read the current account.
        SetDirty();

        if (!IsNoobShopAvailable() && !IsVeteranShopAvailable())
        {
            UIUtils.SetActive(lobbyTimer.gameObject, false);
        }
        else
        {
            // CurrentTime is divided by 1000 so it can be compared with DayToTimeInSeconds in
            // seconds.
            long currentTime = GameUtils.CurrentTime() / 1000;

            long endTime = GameUtils.DayToTimeInSeconds(GameParameters.necronsUnlockNoobOfferEndDay);

            // Counts down in seconds while the noob offer lasts; otherwise the timer object stays
            // visible with its label hidden and its component disabled.
            if (IsNoobShopAvailable() && endTime > currentTime)
            {
                lobbyTimer.Show(currentTime, (int) (endTime - currentTime));
            } 
            else
            {
                UIUtils.SetActive(lobbyTimer.gameObject, true);
                UIUtils.SetActive(lobbyTimer.label.gameObject, false);

                lobbyTimer.enabled = false;
            }
        }
    }

    public void OnShow()
    {
        // An end day of 0 or less leaves the sale label untouched.
        if (saleLeftTime != null && GameParameters.necronsUnlockNoobOfferEndDay > 0)
        {
            saleLeftTime.SetSaleEndDay(GameParameters.necronsUnlockNoobOfferEndDay);
        }
    }

    public bool IsNoobShopAvailable()
    {
        UpdateAvailability();

        return _isNoobShopAvailable && IsNoobShopAvailableByTime();
    }

    public bool IsVeteranShopAvailable()
    {
        UpdateAvailability();

        return _isVeteranShopAvailable;
    }

    public bool IsNecronsShopAvailable()
    {
        return IsNoobShopAvailable() || IsVeteranShopAvailable();
    }

    private void UpdateAvailability()
    {
        if (!_isDirty)
        {
            return;
        }
        
        _account = ServerRequest.account;

        int lastMission = Utils.FindLastMission(_account);

        // Same chapter rule as the missions map: no last mission means chapter 1.
        int chapter = lastMission == 0 ? 1 : MissionsDB.Get(lastMission).chapter;

        // The noob offer applies while the player is still in chapter 1 or when the last mission
        // is 21.
        _isNoobShopAvailable = chapter == 1 || lastMission == 21;

        // The veteran offer needs a completed main campaign and a last mission below chapter 4.
        _isVeteranShopAvailable = chapter < 4 && _account.IsMainCampaignCompleted();
    }

    private bool IsNoobShopAvailableByTime()
    {
        long currentTime = GameUtils.CurrentTime() / 1000;

        long endTime = GameUtils.DayToTimeInSeconds(GameParameters.necronsUnlockNoobOfferEndDay);

        // An end time of 0 counts as no deadline, so the offer stays available.
        return endTime == 0 || endTime > currentTime;
    }
    
    public static bool IsNecronsInfoEvent(string infoEventId)
    {
        return IsNecronsNoobInfoEvent(infoEventId) || IsNecronsVeteranInfoEvent(infoEventId);
    }
    
    private static bool IsNecronsNoobInfoEvent(string infoEventId)
    {
        return infoEventId.StartsWith("info_necrons_n.unlock");
    }

    private static bool IsNecronsVeteranInfoEvent(string infoEventId)
    {
        return infoEventId.StartsWith("info_necrons_v.unlock");
    }
    
    public static bool NeedToShowInfoEvent(string infoEventId)
    {
        // Each event type is checked only against its own offer, and an instance must exist in the
        // scene.
        return (IsNecronsNoobInfoEvent(infoEventId) && SingletonOneScene<NecronsShop>.Instance().IsNoobShopAvailable()) ||
               (IsNecronsVeteranInfoEvent(infoEventId) && SingletonOneScene<NecronsShop>.Instance().IsVeteranShopAvailable());
    }
}
