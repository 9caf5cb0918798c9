/*
 * Shows one card family (a chain of card levels) from a CardLevelsContainerData2 and registers as
 * its listener, so data changes redraw it. The main slot shows the highest level held, with the
 * total copy count, and a label gives the number of levels when there are several. LinkCards can
 * spread the levels over other CardContainers, one level each, and routes their clicks to the card
 * callback; Clear and RemoveLinkedCards undo the registrations.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class CardLevelsContainer2 : MonoBehaviour, CardLevelsContainerData2.IListener
{
    public CardContainer cardContainer;
    public UILabel levelsLabel;
    public GameObject upgradableHighlight;
    public GameObject notCompatibleOverlay;

    private CardLevelsContainerData2 _data;
    private List<CardContainer> _linkedCards;
    private Action<CardLevelsContainer2> _onContainerClick;
    private Action<CardLevelsContainer2, CardContainer> _onCardClick;

    public void Setup(CardLevelsContainerData2 data)
    {
        // Only a different old data object is detached; the new one is then registered either way.
        if (_data != null && _data != data)
        {
            _data.SetListener(null);
        }
        _data = data;
        if (_data != null)
        {
            _data.SetListener(this);
        }
        UpdateView();
    }

    public void Clear()
    {
        RemoveLinkedCards();
        if (_data != null)
        {
            _data.SetListener(null);
            _data = null;
        }
        SetUpgradable(false);
        UIUtils.SetActive(notCompatibleOverlay, false);
        HideCardImage();
    }

    public CardData GetInitialCard()
    {
        return _data != null ? _data.GetInitialCard() : null;
    }

    public bool IsDeckEditorMode()
    {
        return _data != null && _data.IsDeckEditorMode();
    }

    public void SetUpgradable(bool isUpgradable)
    {
        UIUtils.SetActive(upgradableHighlight, isUpgradable);
    }

    public void UpdateArmorTypes(AccountData.ArmorType armorType)
    {
        CardData card = GetInitialCard();
        // Without a card, nothing counts as incompatible, so no overlay or dimming is shown.
        bool compatible = card == null || card.IsCompatibleArmorType(armorType);
        UIUtils.SetActive(notCompatibleOverlay, !compatible);
        if (cardContainer != null)
        {
            cardContainer.SetDimmed(!compatible);
        }
    }

    public void HideCardImage()
    {
        if (cardContainer != null && cardContainer.card != null)
        {
            cardContainer.card.HideCardImage();
        }
    }

    public void LinkCards(List<CardContainer> cards, CardLevelsContainerData2 data)
    {
        RemoveLinkedCards();
        _linkedCards = new List<CardContainer>();

        List<int> levels = GetLevels(data);
        // Levels and containers are paired by index; surplus on either side is ignored.
        for (int i = 0; i < levels.Count && i < cards.Count; i++)
        {
            CardContainer card = cards[i];
            // GetCardsNum gives -1 for an id the data does not hold; Max shows it as 0.
            card.SetCard(CardsDB.Get(levels[i]), Math.Max(0, data.GetCardsNum(levels[i])));
            card.SetDimmed(false);
            card.SetListener(OnLinkedCardClick);
            _linkedCards.Add(card);
        }
    }

    public void RemoveLinkedCards()
    {
        if (_linkedCards == null)
        {
            return;
        }
        foreach (CardContainer card in _linkedCards)
        {
            if (card != null)
            {
                card.SetListener(null);
            }
        }
        // The containers keep showing their cards; only their click listeners are removed.
        _linkedCards = null;
    }

    public void SetOnContainerClickCallback(Action<CardLevelsContainer2> onContainerClick)
    {
        _onContainerClick = onContainerClick;
    }

    public void SetOnCardClickCallback(Action<CardLevelsContainer2, CardContainer> onCardClick)
    {
        _onCardClick = onCardClick;
    }

    public void OnClick()
    {
        if (_data != null && _onContainerClick != null)
        {
            _onContainerClick(this);
        }
    }

    public void OnDataChanged(CardLevelsContainerData2 data)
    {
        UpdateView();
        if (_linkedCards == null)
        {
            return;
        }
        foreach (CardContainer card in _linkedCards)
        {
            if (card.GetCard() != null)
            {
                // Linked counts are refreshed by each container's own card id.
                card.SetCardsNum(Math.Max(0, data.GetCardsNum(card.GetCard().id)));
            }
        }
    }

    private void OnLinkedCardClick(CardContainer card)
    {
        if (_onCardClick != null)
        {
            _onCardClick(this, card);
        }
    }

    private void UpdateView()
    {
        if (_data == null || cardContainer == null)
        {
            return;
        }

        List<int> levels = GetLevels(_data);
        CardData shown = _data.GetInitialCard();
        // Levels run from the initial card upward, so the last level with copies wins: counts 2,
        // 0, 1 for levels 10, 11, 12 show card 12; with no copies the initial card stays.
        foreach (int cardId in levels)
        {
            if (_data.GetCardsNum(cardId) > 0)
            {
                shown = CardsDB.Get(cardId);
            }
        }
        cardContainer.SetCard(shown, _data.GetCardsNum());

        if (levelsLabel != null)
        {
            // "3" for a three-level family, empty for a single level.
            levelsLabel.text = levels.Count > 1 ? levels.Count.ToString() : string.Empty;
        }
    }

    private static List<int> GetLevels(CardLevelsContainerData2 data)
    {
        List<int> levels = new List<int>();
        Dictionary<int, int> cards = data.GetCards();
        // Follows greaterCardId from the initial card, keeping ids the data holds; it stops when
        // every held id is found, greaterCardId is 0, or the next card is not found.
        for (CardData card = data.GetInitialCard(); card != null; card = card.greaterCardId != 0 ? CardsDB.Get(card.greaterCardId) : null)
        {
            if (cards.ContainsKey(card.id))
            {
                levels.Add(card.id);
            }
            if (levels.Count == cards.Count)
            {
                break;
            }
        }
        return levels;
    }
}
