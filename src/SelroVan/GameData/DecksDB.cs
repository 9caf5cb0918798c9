/*
 * Keeps every deck in a static map from deck id to its card list. The map is filled row by row
 * from "decks_view" through AddItem, or read back from the binary file written by Save. The class
 * also builds cached counted views, mapping card id to the number of copies, for single decks and
 * for the merged free-card set. Clear resets the map and both caches. The caches are filled on
 * first request, so they reflect whatever decks were loaded at that time.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SelroVan.GameData
{
    public class DeckData
    {
        public int id;
        public bool isShuffle;
        /// <summary>
        /// Starts empty so that AddItem can append cards one row at a time.
        /// </summary>
        public CardData[] cards = new CardData[0];

        public readonly int ArmorType;
        public readonly string Name;

        public DeckData()
        {
        }

        /// <summary>
        /// Each card id is resolved through CardsDB.Get in order, and duplicates become repeated
        /// entries. ArmorType copies the id, and Name is built from it, so id 3 gives
        /// "armor_type_3". The parameterless constructor leaves ArmorType at 0 and Name null.
        /// </summary>
        public DeckData(int id, int[] cards)
        {
            this.id = id;
            this.cards = new CardData[cards.Length];
            for (int i = 0; i < cards.Length; i++)
            {
                this.cards[i] = CardsDB.Get(cards[i]);
            }

            this.ArmorType = id;
            this.Name = string.Format("armor_type_{0}", id);
        }
    }

    public class DecksDB : IDatabase
    {
        public const byte VERSION = 1;

        /// <summary>
        /// Maps deck id to deck.
        /// </summary>
        private static readonly Dictionary<int, DeckData> _decks = new Dictionary<int, DeckData>();

        /// <summary>
        /// Maps deck id to a count of card id to copies. Entries are built lazily and guarded by
        /// locking on the dictionary itself.
        /// </summary>
        private static readonly Dictionary<int, Dictionary<int, int>> _asAccountDecks =
            new Dictionary<int, Dictionary<int, int>>();

        string IDatabase.GetTableName()
        {
            return "decks_view";
        }

        void IDatabase.Clear()
        {
            _decks.Clear();
            lock (_asAccountDecks)
            {
                _asAccountDecks.Clear();
            }
            // Dropping the merged free-card cache makes the next GetAccountFreeCards rebuild it
            // from fresh data.
            _accountFreeCards = null;
        }

        /// <summary>
        /// Each row adds one card to one deck. The first row seen for a deck creates it and sets
        /// its shuffle flag, and the shuffle values on later rows for that deck are ignored.
        /// </summary>
        void IDatabase.AddItem(ValuesMap map)
        {
            int deckId = (int) map["deck_id"];
            int cardId = (int) map["card_id"];
            bool shuffle = (bool) map["shuffle"];

            DeckData deckData;
            if (!_decks.ContainsKey(deckId))
            {
                deckData = new DeckData()
                {
                    id = deckId,
                    isShuffle = shuffle,
                };
                _decks[deckId] = deckData;
            }
            else
            {
                deckData = _decks[deckId];
            }

            // One copy is appended per row, so repeated card ids produce repeated cards.
            GameUtils.AddToArray(CardsDB.Get(cardId), ref deckData.cards);
        }

        /// <summary>
        /// The file layout is a version byte, then the deck count as an int32, then for each deck
        /// its id, shuffle flag, card count and card ids. Load reads them in exactly this order.
        /// </summary>
        void IDatabase.Save(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(VERSION);
            writer.Write(_decks.Count);
            foreach (DeckData deck in _decks.Values)
            {
                writer.Write(deck.id);
                writer.Write(deck.isShuffle);
                writer.Write(deck.cards.Length);
                foreach (CardData card in deck.cards)
                {
                    writer.Write(card.id);
                }
            }
            // Closing the writer also closes the stream it wraps.
            writer.Close();
        }

        string IDatabase.GetFileName()
        {
            return "Decks";
        }

        void IDatabase.Load(Stream input)
        {
            BinaryReader reader = new BinaryReader(input);
            byte version = reader.ReadByte();
            // On a version mismatch, the error is logged and nothing is read, so the existing
            // decks stay as they were.
            if (version != VERSION)
            {
                Log.Error("Decks data has wrong version: " + version + ", expected: " + VERSION);
                return;
            }
            int count = reader.ReadInt32();
            for (int index = 0; index < count; index++)
            {
                int deckId = reader.ReadInt32();
                bool shuffle = reader.ReadBoolean();
                int cardsCount = reader.ReadInt32();
                int[] cards = new int[cardsCount];
                for (int cIndex = 0; cIndex < cardsCount; cIndex++)
                {
                    cards[cIndex] = reader.ReadInt32();
                }
                // The map is not cleared before reading. Decks from the file replace entries with
                // the same id, and other entries stay.
                DeckData deck = new DeckData(deckId, cards);
                deck.isShuffle = shuffle;
                _decks[deck.id] = deck;
            }
        }

        public static DeckData Get(int id)
        {
            // A missing id logs an error and returns null instead of throwing.
            if (!_decks.ContainsKey(id))
            {
                Log.Error("Requested deck data not found: " + id);
                return null;
            }
            return _decks[id];
        }

        /// <summary>
        /// The counted view is built once per deck id and cached. The returned dictionary is the
        /// shared cached instance, so changes to it are seen by every later caller.
        /// </summary>
        public static Dictionary<int, int> GetAsAccountDeck(int deckId)
        {
            lock (_asAccountDecks)
            {
                if (!_asAccountDecks.ContainsKey(deckId))
                {
                    _asAccountDecks[deckId] = ConvertToAccountDeck(Get(deckId));
                }
            }
            return _asAccountDecks[deckId];
        }

        /// <summary>
        /// Counts copies of each card. For example, cards 5, 5, 7 give {5: 2, 7: 1}.
        /// </summary>
        private static Dictionary<int, int> ConvertToAccountDeck(DeckData deckData)
        {
            Dictionary<int, int> deck = new Dictionary<int, int>();

            foreach (CardData cardData in deckData.cards)
            {
                if (deck.ContainsKey(cardData.id))
                {
                    deck[cardData.id] += 1;
                }
                else
                {
                    deck[cardData.id] = 1;
                }
            }
            return deck;
        }

        /// <summary>
        /// Does the same counting for a plain sequence of ids, without caching anything.
        /// </summary>
        public static Dictionary<int, int> ConvertToAccountDeck(IEnumerable<int> cards)
        {
            Dictionary<int, int> deck = new Dictionary<int, int>();

            foreach (int cardId in cards)
            {
                if (deck.ContainsKey(cardId))
                {
                    deck[cardId] += 1;
                }
                else
                {
                    deck[cardId] = 1;
                }
            }
            return deck;
        }

        /// <summary>
        /// Null means the merged set has not been built since the last Clear.
        /// </summary>
        private static Dictionary<int, int> _accountFreeCards;

        public static Dictionary<int, int> GetAccountFreeCards()
        {
            if (_accountFreeCards == null)
            {
                // This copies the cached deck, so adding the second deck's counts below does not
                // change the cache entry.
                _accountFreeCards = new Dictionary<int, int>(GetAsAccountDeck(GameParameters.freeDeckPowerArmor));

                Dictionary<int, int> freeCardsDeck = GetAsAccountDeck(GameParameters.freeCardsDeckId);
                // Counts for shared card ids are added together. For example, {5: 2} merged with
                // {5: 1, 9: 1} gives {5: 3, 9: 1}.
                foreach (var pair in freeCardsDeck)
                {
                    if (_accountFreeCards.ContainsKey(pair.Key))
                    {
                        _accountFreeCards[pair.Key] += pair.Value;
                    }
                    else
                    {
                        _accountFreeCards.Add(pair.Key, pair.Value);
                    }
                }
            }
            return _accountFreeCards;
        }
    }
}
