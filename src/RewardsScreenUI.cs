/*
 * Shows a reward popup and reports its visibility. Show activates the screen, titles it by the
 * number of cards, fills pooled slots with cash entries first and card entries after, hides slots
 * left over from earlier rewards and asks the grid to lay them out again. While the screen is
 * shown, the hardware back button is routed to Close. Close clears card textures, hides the screen
 * and notifies listeners. Listeners hear true from Show and false from Close.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class RewardsScreenUI : SingletonOneScene<RewardsScreenUI>
{
    public interface IListener
    {
        void OnRewardsScreenShow(bool show);
    }

    public RewardContainerUI rewardPrefab;
    public UIGrid rewardsGrid;
    public UILabel titleLabel;

    /// <summary>
    /// Subscribe skips a listener that is already present, so each listener is told once per event.
    /// </summary>
    private readonly List<IListener> _listeners = new List<IListener>();
    /// <summary>
    /// Slot pool reused by every Show; GetItem grows it and nothing shrinks it, so spare slots are
    /// only deactivated.
    /// </summary>
    private readonly List<RewardContainerUI> _items = new List<RewardContainerUI>();

    public void Subscribe(IListener listener)
    {
        if (!_listeners.Contains(listener))
        {
            _listeners.Add(listener);
        }
    }

    public void Unsubscribe(IListener listener)
    {
        _listeners.Remove(listener);
    }

    public void Show(GameUtils.CashAndCardsReward reward)
    {
        UIUtils.SetActive(gameObject, true);

        // A null reward or null card array counts as zero cards, which selects the plain title.
        int cardsCount = reward != null && reward.cards != null ? reward.cards.Length : 0;
        if (titleLabel != null)
        {
            titleLabel.text = cardsCount > 0
                ? LocalizationUtils.LocalizeText("popup_receive_reward_cards", cardsCount)
                : LocalizationUtils.LocalizeText("popup_receive_reward");
        }

        int itemsCount = 0;
        if (reward != null && reward.cash != null)
        {
            for (int i = 0; i < reward.cash.Length; i++)
            {
                if (reward.cash[i] > 0)
                {
                    // Cash index i maps to the reward type i steps after Credits, so cash[0] is
                    // Credits and cash[1] the next enum value; amounts of zero or less get no slot
                    // and don't advance itemsCount.
                    GetItem(itemsCount++).SetupByReward(reward.cash[i], (RewardType)((int)RewardType.Credits + i));
                }
            }
        }
        if (reward != null && reward.cards != null)
        {
            foreach (int cardId in reward.cards)
            {
                GetItem(itemsCount++).SetupByReward(cardId, RewardType.SpecificCard);
            }
        }
        // Shows the first itemsCount slots and hides the rest; with 5 pooled slots and 3 used,
        // slots 3 and 4 are hidden.
        for (int i = 0; i < _items.Count; i++)
        {
            UIUtils.SetActive(_items[i].gameObject, i < itemsCount);
        }
        if (rewardsGrid != null)
        {
            rewardsGrid.repositionNow = true;
        }

        SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(Close);
        Notify(true);
    }

    public void Close()
    {
        // Unsubscribes before the active check, so the back-button handler is removed even when
        // the screen is already hidden.
        SingletonCrossScene<HardwareButtonController>.Instance().Unsubscribe(Close);
        if (!gameObject.activeSelf)
        {
            return;
        }

        UIUtils.ClearCardsTextures(gameObject);
        UIUtils.SetActive(gameObject, false);
        Notify(false);
    }

    private RewardContainerUI GetItem(int index)
    {
        // Callers pass indexes counting up from 0, so each call adds at most one prefab copy,
        // parented to the grid when there is one.
        while (_items.Count <= index)
        {
            RewardContainerUI item = (RewardContainerUI)Instantiate(rewardPrefab);
            Utils.ParentTo(item.gameObject, rewardsGrid != null ? rewardsGrid.transform : transform);
            _items.Add(item);
        }
        return _items[index];
    }

    private void Notify(bool show)
    {
        // Loops over a copy, so a listener may subscribe or unsubscribe inside its callback
        // without breaking the loop.
        foreach (IListener listener in _listeners.ToArray())
        {
            listener.OnRewardsScreenShow(show);
        }
    }
}
