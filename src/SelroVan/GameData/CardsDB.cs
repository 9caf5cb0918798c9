/*
 * Holds all cards in one static dictionary keyed by card id, shared by every instance, and moves
 * them to and from a binary stream. Save writes a version byte, a count and each card, and Load
 * reads that same layout back. After loading, Load walks each card's lesser and greater chains to
 * reject cycles. Link repeats that check and attaches each card's weapon data. Get answers lookups
 * and treats id 0 as no card.
 */
using System;
using System.Collections.Generic;

using System.Runtime.CompilerServices;

using System.IO;

namespace SelroVan.GameData
{
  public class CardsDB : IDatabase
  {
    /// <summary>
    /// Save writes this byte first and Load compares against it. A stream with any other version is
    /// logged and left unread, so cards already held stay in place.
    /// </summary>
    public const byte VERSION = 3;

    /// <summary>
    /// Because this is static, every instance and every static helper share one set. A card whose
    /// id is already present replaces the earlier one.
    /// </summary>
    private static readonly Dictionary<int, CardData> _cards = new Dictionary<int, CardData>();

    #region IDatabase

    string IDatabase.GetTableName()
    {
      return "cards";
    }

    void IDatabase.Clear()
    {
      _cards.Clear();
    }

    void IDatabase.AddItem(ValuesMap map)
    {
      AddCard(new CardData(map));
    }

    void IDatabase.Save(Stream stream)
    {
        BinaryWriter bw = new BinaryWriter(stream);
        bw.Write(VERSION);
        bw.Write(_cards.Count);
        foreach (CardData card in _cards.Values)
        {
            card.WriteData(bw);
        }
        // Closing the writer also closes the stream passed in by the caller.
        bw.Close();
    }

    string IDatabase.GetFileName()
    {
      return "Cards";
    }

		void IDatabase.Load(Stream input)
    {
      BinaryReader br = new BinaryReader(input);
			byte version = br.ReadByte();
			if (version != VERSION)
			{
				Log.Error("Reimport cards!\nCards data has wrong version: " + version + ", expected: " + VERSION);
				return;
			}

			int quantity = br.ReadInt32();
			for (int i = 0; i < quantity; ++i)
			{
				AddCard(new CardData(br));
			}

      IntegrityCheck();
    }

    #endregion IDatabase

    public static void SetItems(IEnumerable<CardData> cards)
    {
      // This replaces the whole set. When the input has duplicate ids, the last card with that id
      // wins.
      _cards.Clear();
      foreach (CardData card in cards)
      {
        _cards[card.id] = card;
      }
    }

    public static CardData Get(int id)
    {
      // Id 0 marks an absent link, as in lesserCardId, so it yields null instead of throwing.
      if (id == 0)
      {
        return null;
      }
      if (!_cards.ContainsKey(id))
      {
        throw new Exception("Requested card does not exits: " + id);
      }
      CardData card = _cards[id];
      return card;
    }

    public static void Link()
    {
      IntegrityCheck();

      foreach (KeyValuePair<int, CardData> pair in _cards)
      {
        if (pair.Value != null)
        {
          pair.Value.weapon = WeaponsVisualDB.GetWeaponData(pair.Value.weaponId);
        }
      }
    }

    private static void AddCard(CardData card)
    {
      _cards[card.id] = card;
    }

    public static IEnumerable<CardData> Iterator()
    {
      return _cards.Values;
    }

    private static void IntegrityCheck()
    {
      EnsureNoCyclesInCardChains();
    }

    private static void EnsureNoCyclesInCardChains()
    {
      foreach (CardData card in Iterator())
      {
        if (card.lesserCardId != 0)
        {
          // The chain is seeded with the starting card so that a link back to it counts as a
          // cycle. For example, card 5 with lesser 7 and card 7 with lesser 5 throws when 5 is met
          // a second time.
          HashSet<int> chain = new HashSet<int>();
          chain.Add(card.id);
          CardData subCard = card;
          while (subCard.lesserCardId != 0)
          {
            if (chain.Contains(subCard.lesserCardId))
            {
              throw new Exception("Bad card config #" + card.id +
                ": detected cycle in lesser_card_id. Check table wh_data.cards for whole card #" + card.id + " chain");
            }
            chain.Add(subCard.lesserCardId);
            // An id that is absent from the dictionary makes Get throw, so a dangling link stops
            // the check with that exception.
            subCard = Get(subCard.lesserCardId);
            if (subCard == null)
            {
              throw new Exception("Bad card config #" + card.id + ": not found lesser card in DB for id: " + subCard.lesserCardId);
            }
          }
        }
        if (card.greaterCardId != 0)
        {
          HashSet<int> chain = new HashSet<int>();
          chain.Add(card.id);
          CardData subCard = card;
          while (subCard.greaterCardId != 0)
          {
            if (chain.Contains(subCard.greaterCardId))
            {
              throw new Exception("Bad card config #" + card.id +
                ": detected cycle in greater_card_id. Check table wh_data.cards for whole card #" + card.id + " chain");
            }
            chain.Add(subCard.greaterCardId);
            subCard = Get(subCard.greaterCardId);
            if (subCard == null)
            {
              throw new Exception("Bad card config #" + card.id + ": not found greater card in DB for id: " + subCard.lesserCardId);
            }
          }
        }
      }
    }
  }
}
