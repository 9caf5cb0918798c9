/*
 * A reward message popup. SetupRewards fills the reward widgets, and ShowDialog sets the text and
 * shows the popup. It closes on a timer, a click or a call to Close.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class PopupRewardMessageUI : MonoBehaviour
{
    public UILabel textLabel;
    public VictoryChallengeUI.RewardUI[] rewardsUI;
    public UIGrid rewardsGrid;
    public float autohideDelay = 3f;

    private float _timeLeft;

    void Update()
    {
        if (_timeLeft <= 0f)
        {
            return;
        }

        _timeLeft -= Time.deltaTime;
        if (_timeLeft <= 0f)
        {
            Close();
        }
    }

    public void SetupRewards(RewardItemData[] rewards, bool isReusable, List<RewardItemData> precalculatedRewards = null)
    {
        if (rewardsUI != null)
        {
            foreach (VictoryChallengeUI.RewardUI rewardUI in rewardsUI)
            {
                // Every RewardUI gets the same full reward list.
                rewardUI.SetRewards(rewards, true, isReusable, precalculatedRewards);
            }
        }

        if (rewardsGrid != null)
        {
            rewardsGrid.repositionNow = true;
        }
    }

    public void ShowDialog(bool translate, string text, bool autohide = true)
    {
        if (textLabel != null)
        {
            if (translate)
            {
                LocalizationUtils.SetLabelText(textLabel, text);
            }
            else
            {
                textLabel.text = text;
            }
        }

        UIUtils.SetActive(gameObject, true);
        UIUtils.PlayTweens(gameObject, true, true);

        // With autohide off, or with autohideDelay at zero or below, the timer stays idle; only
        // OnClick or Close then hides the popup.
        _timeLeft = autohide ? autohideDelay : 0f;
        if (!autohide)
        {
            // A popup that stays open is subscribed to HardwareButtonController; Close
            // unsubscribes it in every case.
            SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(gameObject);
        }
    }

    public void OnClick()
    {
        Close();
    }

    public void Close()
    {
        _timeLeft = 0f;
        SingletonCrossScene<HardwareButtonController>.Instance().Unsubscribe(gameObject);
        UIUtils.SetActive(gameObject, false);
    }
}
