/*
 * Keeps the copy counts of one card family, keyed by card id, around its initial card.
 * PrepareForUseInDeckEditor switches deck editor mode on by recording the total as the initial
 * count, with -1 meaning off. Decreasing a level moves copies into the deck and increasing returns
 * them; the number in the deck is the initial count minus the current one, capped by the deck
 * maximum. Every change to the counts notifies the single listener.
 */
using System.Collections.Generic;
using SelroVan.GameData;

public class CardLevelsContainerData2
{
	public interface IListener
	{
		void OnDataChanged(CardLevelsContainerData2 data);
	}

	private CardData _initialCard;

	private bool _isSpawnCompanion;

	private CardLevelsContainerData2.IListener _listener;

	private Dictionary<int, int> _cards = new Dictionary<int, int>();

	/// <summary>
	/// -1 in these three fields means deck editor mode is off.
	/// </summary>
	private int _initialCardsNum = -1;

	private int _currentCardsNum = -1;

	private int _maxCardsNumInDeck = -1;

	public CardLevelsContainerData2()
	{
	}

	public void Setup(CardData card)
	{
		// Clear also drops the listener, so SetListener has to follow Setup.
		this.Clear();
		this._initialCard = card;
		this._maxCardsNumInDeck = this._initialCard.amountRestriction;
		if (this._maxCardsNumInDeck <= 0)
		{
			// An amountRestriction of 0 or less allows 3 copies in the deck.
			this._maxCardsNumInDeck = 3;
		}
		this._isSpawnCompanion = this._initialCard.IsSpawnCompanion();
	}

	public bool IsSpawnCompanion()
	{
		return this._isSpawnCompanion;
	}

	public void PrepareForUseInDeckEditor()
	{
		this._initialCardsNum = 0;
		foreach (KeyValuePair<int, int> keyValuePair in this._cards)
		{
			this._initialCardsNum += keyValuePair.Value;
		}
		this._currentCardsNum = this._initialCardsNum;
	}

	public void SetListener(CardLevelsContainerData2.IListener listener)
	{
		this._listener = listener;
	}

	public void Clear()
	{
		this._initialCardsNum = -1;
		this._currentCardsNum = -1;
		this._maxCardsNumInDeck = -1;
		this._cards.Clear();
		this._listener = null;
	}

	public CardData GetInitialCard()
	{
		return this._initialCard;
	}

	public Dictionary<int, int> GetCards()
	{
		return this._cards;
	}

	public int GetInitialCardsNum()
	{
		return this._initialCardsNum;
	}

	public int GetCurrentCardsNum()
	{
		return this._currentCardsNum;
	}

	public int GetMaxCardsNumInDeck()
	{
		return this._maxCardsNumInDeck;
	}

	public int GetCardsInDeck()
	{
		// Initial 5 and current 3 mean 2 copies in the deck.
		return (!this.IsDeckEditorMode()) ? 0 : (this._initialCardsNum - this._currentCardsNum);
	}

	public int GetCardsNum()
	{
		int num = 0;
		foreach (KeyValuePair<int, int> keyValuePair in this._cards)
		{
			num += keyValuePair.Value;
		}
		return num;
	}

	public int GetCardsNum(int cardId)
	{
		int result = -1;
		// -1 marks an id not in the family, which differs from a held count of 0.
		return (!this._cards.TryGetValue(cardId, out result)) ? -1 : result;
	}

	public bool IsDeckEditorMode()
	{
		return this._initialCardsNum != -1;
	}

	public bool Contains(int cardId)
	{
		return this._cards.ContainsKey(cardId);
	}

	// Whether count more copies of the card (fewer when count is negative) fit into the deck being edited;
	// the copies themselves move with DecreaseCardsNum / IncreaseCardsNum.
	public bool AddCardToDeck(int cardId, int count)
	{
		if (!this.IsDeckEditorMode() || !this.Contains(cardId))
		{
			return false;
		}
		// With 2 in the deck and a maximum of 3, a count of 1 fits, while 2 would make 4 and does
		// not.
		int cardsInDeck = this.GetCardsInDeck() + count;
		return cardsInDeck >= 0 && cardsInDeck <= this._maxCardsNumInDeck;
	}

	public void AddCard(CardData card, int num)
	{
		// Cards outside this family's levels are ignored.
		if (!this._initialCard.IsOneOfLevelUpgrade(card))
		{
			return;
		}
		if (this._cards.ContainsKey(card.id))
		{
			this.IncreaseCardsNum(card, num);
		}
		else
		{
			// A new level entry does not change the current count, which moves only through
			// IncreaseCardsNum and DecreaseCardsNum.
			this._cards[card.id] = num;
			this.NotifyListener();
		}
	}

	public void RemoveEmptyCards()
	{
		if (this.IsDeckEditorMode())
		{
			Log.Error("Don't use RemoveEmptyCards in deck editor mode!");
			return;
		}
		List<int> list = new List<int>();
		foreach (KeyValuePair<int, int> keyValuePair in this._cards)
		{
			if (keyValuePair.Value == 0)
			{
				list.Add(keyValuePair.Key);
			}
		}
		foreach (int key in list)
		{
			this._cards.Remove(key);
		}
		this.NotifyListener();
	}

	public void IncreaseCardsNum(CardData card, int num)
	{
		this.IncreaseCardsNum(card.id, num);
	}

	public void IncreaseCardsNum(int cardId, int num)
	{
		if (this._cards.ContainsKey(cardId))
		{
			this._cards[cardId] += num;
			this.AddToCurrentCardsNum(num);
			this.NotifyListener();
		}
	}

	public bool DecreaseCardsNum(CardData card, int num)
	{
		return this.DecreaseCardsNum(card.id, num);
	}

	public bool DecreaseCardsNum(int cardId, int num)
	{
		// Copies already in the deck: initial 5, current 3 and maximum 3 refuse a decrease of 2,
		// since 2 + 2 > 3. Outside editor mode the check is skipped.
		int num2 = this._initialCardsNum - this._currentCardsNum;
		if (this.IsDeckEditorMode() && num2 + num > this._maxCardsNumInDeck)
		{
			Log.Debug(string.Concat(new object[]
			{
				"Card ",
				this._initialCard,
				" initialNum ",
				this._initialCardsNum,
				" current ",
				this._currentCardsNum,
				" max ",
				this._maxCardsNumInDeck,
				" try decrease ",
				num
			}));
			return false;
		}
		bool flag = false;
		if (this._cards.ContainsKey(cardId))
		{
			// A count never drops below 0; a refused decrease leaves the data unchanged and
			// returns false.
			flag = (this._cards[cardId] - num >= 0);
			if (flag)
			{
				this._cards[cardId] -= num;
				this.AddToCurrentCardsNum(-num);
				this.NotifyListener();
			}
		}
		return flag;
	}

	private void AddToCurrentCardsNum(int num)
	{
		if (!this.IsDeckEditorMode())
		{
			return;
		}
		this._currentCardsNum += num;
		// Clamping to 0 .. initial means returning more copies than were taken out cannot raise
		// the current count above the initial one.
		this._currentCardsNum = GameUtils.Clamp<int>(this._currentCardsNum, 0, this._initialCardsNum);
	}

	private void NotifyListener()
	{
		if (this._listener != null)
		{
			this._listener.OnDataChanged(this);
		}
	}
}
