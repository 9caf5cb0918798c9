/*
 * Holds a card collection as one CardLevelsContainerData2 per card family, found through each
 * card's initial level, with filtering, sorting and paging. AddToCollection creates a family with
 * every level (0 copies for levels not held) or adds to the existing one, and records the order in
 * which families were first added. Each change rebuilds the visible list, which is filtered, then
 * sorted, then has its page clamped, and notifies the listener. Pages are slices of the visible
 * list. Clear keeps the filters, sort, special first card and listener.
 */
using System;
using System.Collections.Generic;
using SelroVan.GameData;

public class CardsCollectionData2
{
    public interface IListener
    {
        void OnCollectionChanged();
        void OnPageChanged();
        void OnSortChanged();
    }

    [Flags]
    public enum FilterType
    {
        All = 0,
        Move = 1,
        Use = 2,
        Equip = 4
    }

    // one bit per CardData.Rarity
    [Flags]
    public enum FilterRare
    {
        /// <summary>
        /// 0 turns the rarity filter off.
        /// </summary>
        All = 0,
        Common = 1,
        UnCommon = 2,
        Rare = 4,
        Epic = 8,
        Legendary = 16
    }

    public enum SortType
    {
        Default,
        New,
        Level,
        Effort,
        Accuracy,
        Range,
        Rarity,
        Upgrade
    }

    private readonly List<CardLevelsContainerData2> _containers = new List<CardLevelsContainerData2>();
    private readonly List<CardLevelsContainerData2> _visible = new List<CardLevelsContainerData2>();
    /// <summary>
    /// Increasing number per new family; the New sort puts higher numbers first, so the newest come
    /// first.
    /// </summary>
    private readonly Dictionary<CardLevelsContainerData2, int> _addOrder = new Dictionary<CardLevelsContainerData2, int>();
    private int _addCounter;

    private IListener _listener;
    /// <summary>
    /// Kept at 1 or more so the page arithmetic never divides by zero.
    /// </summary>
    private int _itemsPerPage = 1;
    private int _currentPage;
    private bool _isDeckEditorMode;
    /// <summary>
    /// 0 means no card is pinned first.
    /// </summary>
    private int _specialFirstCardId;

    private FilterRare _filterRare = FilterRare.All;
    private FilterType _filterType = FilterType.All;
    private SortType _sortType = SortType.Default;

    public void SetListener(IListener listener)
    {
        _listener = listener;
    }

    public void SetItemsPerPage(int itemsPerPage)
    {
        _itemsPerPage = Math.Max(1, itemsPerPage);
        ClampPage();
        NotifyPageChanged();
    }

    public void Clear()
    {
        foreach (CardLevelsContainerData2 container in _containers)
        {
            container.Clear();
        }
        _containers.Clear();
        _visible.Clear();
        _addOrder.Clear();
        _addCounter = 0;
        _currentPage = 0;
        _isDeckEditorMode = false;
    }

    public void RemoveCardDataListeners()
    {
        foreach (CardLevelsContainerData2 container in _containers)
        {
            container.SetListener(null);
        }
    }

    public void PrepareForUseInDeckEditor()
    {
        // The flag also puts families created later into editor mode.
        _isDeckEditorMode = true;
        foreach (CardLevelsContainerData2 container in _containers)
        {
            container.PrepareForUseInDeckEditor();
        }
    }

    public void AddToCollection(int cardId, int count)
    {
        CardData card = CardsDB.Get(cardId);
        if (card == null)
        {
            Log.Error("AddToCollection: no card " + cardId);
            return;
        }

        CardLevelsContainerData2 container = FindContainerData(cardId);
        if (container == null)
        {
            container = new CardLevelsContainerData2();
            CardData initial = GetInitialCard(card);
            container.Setup(initial);
            // every level of the card is shown, the ones not held with no copies: a card evolves into the next
            for (CardData level = initial; level != null; level = level.greaterCardId != 0 && level.greaterCardId != initial.id ? CardsDB.Get(level.greaterCardId) : null)
            {
                // The added count goes to the level being added; every other level gets 0.
                container.AddCard(level, level.id == cardId ? count : 0);
            }
            if (_isDeckEditorMode)
            {
                container.PrepareForUseInDeckEditor();
            }
            _containers.Add(container);
            // The prefix increment gives the first family 1, so GetAddOrder's 0 for an unknown
            // family sorts it as oldest.
            _addOrder[container] = ++_addCounter;
        }
        else if (container.Contains(cardId))
        {
            container.IncreaseCardsNum(cardId, count);
        }
        else
        {
            // The family exists but lacks this level, for instance after RemoveEmptyCards.
            container.AddCard(card, count);
        }

        UpdateVisible();
        NotifyCollectionChanged();
    }

    public void RemoveFromCollection(CardLevelsContainerData2 container)
    {
        // Removing an absent family does nothing and sends no notification.
        if (container == null || !_containers.Remove(container))
        {
            return;
        }
        _addOrder.Remove(container);
        container.Clear();

        UpdateVisible();
        NotifyCollectionChanged();
    }

    public CardLevelsContainerData2 FindContainerData(int cardId)
    {
        CardData card = CardsDB.Get(cardId);
        if (card == null)
        {
            return null;
        }
        return FindContainerByInitialCard(GetInitialCard(card).id);
    }

    public CardLevelsContainerData2 FindContainerByInitialCard(int cardId)
    {
        foreach (CardLevelsContainerData2 container in _containers)
        {
            if (container.GetInitialCard() != null && container.GetInitialCard().id == cardId)
            {
                return container;
            }
        }
        return null;
    }

    public List<CardLevelsContainerData2> GetCurrentPage()
    {
        // Ten visible families, 4 per page and page 2 give start 8 and a list of 2.
        int start = _currentPage * _itemsPerPage;
        if (start >= _visible.Count)
        {
            return new List<CardLevelsContainerData2>();
        }
        return _visible.GetRange(start, Math.Min(_itemsPerPage, _visible.Count - start));
    }

    // 1 for the first page, 0 when there is nothing to show
    public int GetCurrentPageIndex()
    {
        return GetPagesCount() == 0 ? 0 : _currentPage + 1;
    }

    public int GetPagesCount()
    {
        // Ceiling division: 10 items at 4 per page make 3 pages; no items make 0.
        return (_visible.Count + _itemsPerPage - 1) / _itemsPerPage;
    }

    public bool NextPage()
    {
        // The last page index is the page count minus one.
        if (_currentPage + 1 >= GetPagesCount())
        {
            return false;
        }
        _currentPage++;
        NotifyPageChanged();
        return true;
    }

    public bool PrevPage()
    {
        if (_currentPage <= 0)
        {
            return false;
        }
        _currentPage--;
        NotifyPageChanged();
        return true;
    }

    public void SetCurrentPageCard(int cardId)
    {
        CardLevelsContainerData2 container = FindContainerData(cardId);
        int index = container == null ? -1 : _visible.IndexOf(container);
        if (index < 0)
        {
            return;
        }
        // Index 9 at 4 per page is page 2.
        _currentPage = index / _itemsPerPage;
        NotifyPageChanged();
    }

    // The card is shown first, whatever the order (the tutorials point at it).
    public void SetSpecialFirstCardId(int cardId)
    {
        _specialFirstCardId = cardId;
        UpdateVisible();
        NotifyCollectionChanged();
    }

    public void AplyFilter(FilterRare filterRare, FilterType filterType)
    {
        _filterRare = filterRare;
        _filterType = filterType;
        // Changing the filter returns to the first page, while a new sort keeps the page, clamped.
        _currentPage = 0;
        UpdateVisible();
        if (_listener != null)
        {
            _listener.OnSortChanged();
        }
        NotifyPageChanged();
    }

    public void SetSortType(SortType sortType)
    {
        _sortType = sortType;
        UpdateVisible();
        if (_listener != null)
        {
            _listener.OnSortChanged();
        }
        NotifyPageChanged();
    }

    public static CardData GetInitialCard(CardData card)
    {
        CardData initial = card;
        // Walks lesserCardId down to the lowest level, stopping at 0, at an unknown id, or when
        // the chain leads back to the starting card.
        while (initial.lesserCardId != 0)
        {
            CardData lesser = CardsDB.Get(initial.lesserCardId);
            if (lesser == null || lesser == card)
            {
                break;
            }
            initial = lesser;
        }
        return initial;
    }

    private void UpdateVisible()
    {
        _visible.Clear();
        foreach (CardLevelsContainerData2 container in _containers)
        {
            if (IsVisible(container))
            {
                _visible.Add(container);
            }
        }
        _visible.Sort(Compare);
        ClampPage();
    }

    private bool IsVisible(CardLevelsContainerData2 container)
    {
        CardData card = container.GetInitialCard();
        if (card == null)
        {
            return false;
        }
        // Rarity value n is tested against bit 1 << n, so a rarity of value 2 needs bit 4 set.
        if (_filterRare != FilterRare.All && (_filterRare & (FilterRare)(1 << (int)card.rarity)) == 0)
        {
            return false;
        }
        if (_filterType != FilterType.All)
        {
            // A card passes when it matches any selected type.
            bool matches = ((_filterType & FilterType.Move) != 0 && card.IsMove())
                || ((_filterType & FilterType.Use) != 0 && card.IsUse())
                || ((_filterType & FilterType.Equip) != 0 && card.IsEquip());
            if (!matches)
            {
                return false;
            }
        }
        return true;
    }

    private int Compare(CardLevelsContainerData2 a, CardLevelsContainerData2 b)
    {
        CardData cardA = a.GetInitialCard();
        CardData cardB = b.GetInitialCard();

        // The pinned card sorts before every other one, whatever the sort type.
        if (_specialFirstCardId != 0 && cardA.id != cardB.id)
        {
            if (cardA.id == _specialFirstCardId) return -1;
            if (cardB.id == _specialFirstCardId) return 1;
        }

        int result = 0;
        switch (_sortType)
        {
            case SortType.New:
                // Higher values come first in the descending sorts: New, Level, Accuracy, Range
                // and Rarity, and upgradable families come first in Upgrade; Effort is ascending.
                // Ties and Default fall back to ascending initial card id.
                result = GetAddOrder(b).CompareTo(GetAddOrder(a));
                break;
            case SortType.Level:
                result = GetTopLevel(b).CompareTo(GetTopLevel(a));
                break;
            case SortType.Effort:
                result = cardA.effort.CompareTo(cardB.effort);
                break;
            case SortType.Accuracy:
                result = cardB.accuracy.CompareTo(cardA.accuracy);
                break;
            case SortType.Range:
                result = cardB.MaxRange().CompareTo(cardA.MaxRange());
                break;
            case SortType.Rarity:
                result = cardB.rarity.CompareTo(cardA.rarity);
                break;
            case SortType.Upgrade:
                result = IsUpgradable(b).CompareTo(IsUpgradable(a));
                break;
        }
        return result != 0 ? result : cardA.id.CompareTo(cardB.id);
    }

    private int GetAddOrder(CardLevelsContainerData2 container)
    {
        int order;
        return _addOrder.TryGetValue(container, out order) ? order : 0;
    }

    private static int GetTopLevel(CardLevelsContainerData2 container)
    {
        int level = 0;
        foreach (KeyValuePair<int, int> pair in container.GetCards())
        {
            CardData card = CardsDB.Get(pair.Key);
            if (card != null && pair.Value > 0)
            {
                // Only levels with copies count towards the top level.
                level = Math.Max(level, card.level);
            }
        }
        return level;
    }

    private static bool IsUpgradable(CardLevelsContainerData2 container)
    {
        foreach (KeyValuePair<int, int> pair in container.GetCards())
        {
            CardData card = CardsDB.Get(pair.Key);
            // A family is upgradable when any upgradable level holds at least CARDS_PER_UPGRADE
            // copies.
            if (card != null && card.IsUpgradable() && pair.Value >= AccountUtils.CARDS_PER_UPGRADE)
            {
                return true;
            }
        }
        return false;
    }

    private void ClampPage()
    {
        int pages = GetPagesCount();
        if (_currentPage >= pages)
        {
            // With no pages, the current page is 0.
            _currentPage = Math.Max(0, pages - 1);
        }
    }

    private void NotifyCollectionChanged()
    {
        if (_listener != null)
        {
            _listener.OnCollectionChanged();
        }
    }

    private void NotifyPageChanged()
    {
        if (_listener != null)
        {
            _listener.OnPageChanged();
        }
    }
}
