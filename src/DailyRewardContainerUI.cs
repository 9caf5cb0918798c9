/*
 * Shows one day's slot in a daily-reward list. Setup marks past days as done and labels the
 * player's current day "today" and other days by number. On the current day it either plays the
 * tween and highlight when the reward can be claimed, or starts the countdown to the next day.
 */
using UnityEngine;

public class DailyRewardContainerUI : RewardContainerUI
{
    public UILabel loginNumText;

    public GameObject isDoneIcon;

    private UITimer _nextRewardTimer;
    public GameObject highlight;

    protected override bool Init()
    {
        // The timer is fetched and disabled only when the base Init returns false.
        if (!base.Init())
        {
            _nextRewardTimer = GetComponent<UITimer>();
            _nextRewardTimer.enabled = false;
            return false;
        }
        return true;
    }

    public void Setup(int rewardDay, int rewardId, int playerDay, bool isRewardAvailable)
    {
        SetupByRewardId(rewardId);

        UIUtils.SetActive(isDoneIcon, rewardDay < playerDay);
        bool isCurrentDay = rewardDay == playerDay;
        if (loginNumText != null)
        { 
            // rewardDay is zero-based, so day 0 is shown as day 1.
            loginNumText.text = isCurrentDay ? LocalizationUtils.LocalizeText("today") :  LocalizationUtils.LocalizeText("label_day_index", rewardDay + 1);
        }
        // Reset first so a reused container does not keep a highlight from an earlier Setup.
        UIUtils.SetActive(highlight, false);        
        if (isCurrentDay)
        {
            if (isRewardAvailable)
            {
                _tweener.enabled = true;
                _tweener.PlayForward();
                UIUtils.SetActive(highlight, true);
            }
            else
            {
                DailyRewardScreen.SetupNextDayTimer(_nextRewardTimer);
            }
        }
    }

    public void OnDone(bool isDone = true)
    {
        UIUtils.SetActive(isDoneIcon, isDone);
    }
}
