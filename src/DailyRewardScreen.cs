/*
 * Shows the daily reward calendar and claims today's reward. A non-negative day from
 * GetCurrentDailyReward means a reward can be claimed. The click guards against a second request
 * and asks the server. The response updates the account's day fields, grants the reward, saves,
 * notifies cash listeners and opens the rewards screen. UpdateDays rebuilds tiles, buttons and the
 * next-day countdown after each step.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Operations;

public class DailyRewardScreen : SwitchableScreen
{
    public DailyRewardContainerUI[] days;
    public GameButtonUI getRewardButton;
    public UITimer nextRewardTimer;

    /// <summary>
    /// Set while a request is pending so repeated clicks don't send another; cleared when any
    /// response arrives.
    /// </summary>
    private bool _isRequestSent;

    protected override void Prepare()
    {
        base.Prepare();
        windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);
        windowFrame.SetRightButtonListener(gameObject, "OnGetRewardClick");
    }

    protected override void OnActivated()
    {
        UpdateDays();
    }

    public void OnGetRewardClick()
    {
        if (_isRequestSent || AccountUtils.GetCurrentDailyReward(ServerRequest.account) < 0)
        {
            return;
        }
        _isRequestSent = true;
        ProgressDialogUI.ShowProgress("label_status_connecting", true);
        ServerRequest.GetDailyReward(OnDailyRewardResponse);
    }

    private void OnDailyRewardResponse(AbstractResponse response)
    {
        _isRequestSent = false;
        ProgressDialogUI.Hide();

        GetDailyRewardResponse rewardResponse = response as GetDailyRewardResponse;
        if (rewardResponse == null || rewardResponse.reward == null)
        {
            UpdateDays();
            return;
        }

        AccountData account = ServerRequest.account;
        // Computed from the local account, which still shows the day as unclaimed at this point.
        int day = AccountUtils.GetCurrentDailyReward(account);
        if (day >= 0)
        {
            // the server marked the day as taken on its copy of the account
            account.dailyRewardDay = day;
            account.dailyRewardServerDay = GameUtils.CurrentServerDay();
        }
        AccountUtils.GrantReward(account, rewardResponse.reward);
        Utils.SaveAccount();
        SingletonOneScene<LobbyLogic>.Instance().FireAccountCashChanged();

        UpdateDays();
        SingletonOneScene<LobbyUI>.Instance().OpenRewardsScreen(rewardResponse.reward, null);
    }

    private void UpdateDays()
    {
        AccountData account = ServerRequest.account;
        int currentDay = AccountUtils.GetCurrentDailyReward(account);
        bool isRewardAvailable = currentDay >= 0;
        // With nothing to claim, today falls back to the last claimed day, so that tile is marked
        // done.
        int today = isRewardAvailable ? currentDay : account.dailyRewardDay;

        List<DailyRewardData> rewards = new List<DailyRewardData>(DailyRewardsDB.Iterator());
        // Sorted by day so tile i shows the i-th day; tiles beyond the database's entries are
        // hidden.
        rewards.Sort((a, b) => a.day.CompareTo(b.day));
        for (int i = 0; i < days.Length; i++)
        {
            bool hasDay = i < rewards.Count;
            UIUtils.SetActive(days[i].gameObject, hasDay);
            if (hasDay)
            {
                // Days are passed zero-based: data day 1 becomes index 0, and today is shifted the
                // same way.
                days[i].Setup(rewards[i].day - 1, rewards[i].rewardId, today - 1, isRewardAvailable);
                if (!isRewardAvailable && rewards[i].day == today)
                {
                    days[i].OnDone();
                }
            }
        }

        if (getRewardButton != null)
        {
            getRewardButton.SetEnabled(isRewardAvailable);
        }
        if (windowFrame != null && windowFrame.rightButton != null)
        {
            UIUtils.SetActive(windowFrame.rightButton.gameObject, isRewardAvailable);
        }
        if (nextRewardTimer != null)
        {
            UIUtils.SetActive(nextRewardTimer.gameObject, !isRewardAvailable);
            if (!isRewardAvailable)
            {
                SetupNextDayTimer(nextRewardTimer);
            }
        }
    }

    public static void SetupNextDayTimer(UITimer timer)
    {
        if (timer == null)
        {
            return;
        }
        timer.enabled = true;
        // Both values are divided by 1000 before being passed, and the remaining time is cast to
        // int.
        timer.Show(GameUtils.CurrentTime() / 1000, (int)(GameUtils.TimeTillNextDay() / 1000));
    }
}
