/*
 * Holds a player's account as one sendable object: cash in five slots, owned cards, one deck per
 * armour type, mate levels and rest times, challenge and mission progress, upgrades, PvP rating
 * and client prefs. The constructor seeds starting cash, experience, the registration date and the
 * PowerArmor unlock, and, when the free decks exist in DecksDB, the free cards and the PowerArmor
 * deck. Query methods combine this state with the static databases (CardsDB, UpgradesDB,
 * MissionsDB, ChallengesDB, PvpGroupsDB), and accessors replace null deck and mate entries on
 * first use. GetPrefsIfChanged remembers a hash of the last prefs it returned, so prefs are handed
 * out again only after they change.
 */
using System;
using System.Collections.Generic;
using SelroVan.QuestEvents;

namespace SelroVan.GameData
{
    [SendableClass]
    public class AccountData
    {
        public const int ARMORS_COUNT = 3;
        public const int MATES_COUNT = 6;
        public const int CASH_COUNT = 5;
        /// <summary>
        /// Mates with an index below this (Mate1 to Mate5) are unlocked for free; Mate6 needs an
        /// entry in extraMates.
        /// </summary>
        private const int FREE_MATES_COUNT = 5;

        public enum ArmorType
        {
            PowerArmor,
            Terminator,
            Scout,
            None
        }

        /// <summary>
        /// Hero is 0 and MATE_1 to MATE_6 are 1 to 6, so subtracting MATE_1 turns a mate unit into
        /// its Mate index; None (-1) lies outside both ranges.
        /// </summary>
        public enum PlayerUnits
        {
            None = -1,
            Hero = 0,
            MATE_1,
            MATE_2,
            MATE_3,
            MATE_4,
            MATE_5,
            MATE_6
        }

        public enum Mate
        {
            Mate1,
            Mate2,
            Mate3,
            Mate4,
            Mate5,
            Mate6
        }

        public enum PlayerRating
        {
            PvEMatches,
            PvPMatches,
            SurvivalMatches,
            SurvivalMaxWave
        }

        [SendableClass]
        public class MateConfig
        {
            [Data(code = 0)] public int level = 1;
            // milliseconds (GameUtils.CurrentTime) when the mate may fight again
            [Data(code = 1)] public long timeWhenRested;
        }

        [SendableClass]
        public class AccountCard
        {
            [Data(code = 0)] public int cardId;
            [Data(code = 1)] public int count;
        }

        [SendableClass]
        public class DeckCard
        {
            [Data(code = 0)] public int cardId;
            [Data(code = 1)] public int count;
        }

        [SendableClass]
        public class AccountDeck
        {
            [Data(code = 0)] public List<DeckCard> cards = new List<DeckCard>();

            /// <summary>
            /// Expands each entry into count references to the same CardsDB card: an entry with
            /// cardId 7 and count 3 adds three items. Entries with a count of zero or less add
            /// nothing.
            /// </summary>
            public CardData[] ToCardsList()
            {
                List<CardData> result = new List<CardData>();
                foreach (DeckCard card in cards)
                {
                    CardData data = CardsDB.Get(card.cardId);
                    for (int i = 0; i < card.count; i++)
                    {
                        result.Add(data);
                    }
                }
                return result.ToArray();
            }

            /// <summary>
            /// Sums the counts per card id and skips entries that are not positive, so two entries
            /// for one id with counts 2 and 1 merge into 3. For an id not yet present, TryGetValue
            /// leaves count at 0.
            /// </summary>
            public Dictionary<int, int> ToCardsDictionary()
            {
                Dictionary<int, int> result = new Dictionary<int, int>();
                foreach (DeckCard card in cards)
                {
                    if (card.count <= 0) continue;
                    int count;
                    result.TryGetValue(card.cardId, out count);
                    result[card.cardId] = count + card.count;
                }
                return result;
            }

            /// <summary>
            /// Adds up every entry with the given id, whatever its sign; returns 0 for a card that
            /// is not in the deck.
            /// </summary>
            public int GetCount(int cardId)
            {
                int result = 0;
                foreach (DeckCard card in cards)
                {
                    if (card.cardId == cardId) result += card.count;
                }
                return result;
            }

            /// <summary>
            /// Total number of cards, found by summing the counts of all entries.
            /// </summary>
            public int GetSize()
            {
                int result = 0;
                foreach (DeckCard card in cards)
                {
                    result += card.count;
                }
                return result;
            }

            /// <summary>
            /// Applies a signed change to the first entry with this id and creates the entry when
            /// there is none. An entry whose count drops to zero or below is removed: a count of 2
            /// changed by -3 reaches -1, and the entry is dropped.
            /// </summary>
            public void Change(int cardId, int count)
            {
                DeckCard card = cards.Find(c => c.cardId == cardId);
                if (card == null)
                {
                    card = new DeckCard { cardId = cardId };
                    cards.Add(card);
                }
                card.count += count;
                if (card.count <= 0)
                {
                    cards.Remove(card);
                }
            }

            /// <summary>
            /// Builds a deck with entries in ascending id order and leaves out ids whose count is
            /// not positive; a null map gives an empty deck.
            /// </summary>
            public static AccountDeck FromDictionary(Dictionary<int, int> deckCards)
            {
                AccountDeck deck = new AccountDeck();
                if (deckCards == null) return deck;
                List<int> ids = new List<int>(deckCards.Keys);
                ids.Sort();
                foreach (int id in ids)
                {
                    if (deckCards[id] > 0)
                    {
                        deck.cards.Add(new DeckCard { cardId = id, count = deckCards[id] });
                    }
                }
                return deck;
            }
        }

        [Data(code = 0)] public int id;
        [Data(code = 1, isOptional = true)] public string name;
        [Data(code = 2)] public int level = 1;
        [Data(code = 3)] public int heroExperience;
        /// <summary>
        /// Replaced in the constructor by the configured starting amounts.
        /// </summary>
        [Data(code = 4)] public int[] cash = new int[CASH_COUNT];
        [Data(code = 5)] public Dictionary<int, AccountCard> cardsOwned = new Dictionary<int, AccountCard>();
        /// <summary>
        /// Indexed by (int)ArmorType, so only PowerArmor, Terminator and Scout (0 to 2) have a
        /// deck; ArmorType.None has none.
        /// </summary>
        [Data(code = 6)] public AccountDeck[] decks = new AccountDeck[ARMORS_COUNT];
        [Data(code = 7)] public ArmorType selectedArmor = ArmorType.PowerArmor;
        [Data(code = 8)] public PlayerUnits[] selectedMates = new PlayerUnits[0];
        /// <summary>
        /// Indexed by (int)Mate; GetMateData fills null slots on access.
        /// </summary>
        [Data(code = 9)] public MateConfig[] matesData = new MateConfig[MATES_COUNT];
        [Data(code = 10, isOptional = true)] public int savedMissionId;
        [Data(code = 11, isOptional = true)] public int pvpRating;
        [Data(code = 12, isOptional = true)] public int legendaryLadderPlace;
        [Data(code = 13)] public List<int> completedChallenges = new List<int>();
        [Data(code = 14, isOptional = true)] public List<int> completedChallengesByMoney = new List<int>();
        // bought mates, as AccountData.Mate values
        [Data(code = 15, isOptional = true)] public List<int> extraMates = new List<int>();
        [Data(code = 16, isOptional = true)] public List<int> randomMissions = new List<int>();
        [Data(code = 17, isOptional = true)] public bool facebookVisited;
        [Data(code = 18, isOptional = true)] public bool twitterVisited;
        [Data(code = 19, isOptional = true)] public int paymentsCount;
        // "yyyy-MM-dd", UTC
        [Data(code = 20, isOptional = true)] public string registrationDate;
        [Data(code = 21)] public List<ArmorType> unlockedArmors = new List<ArmorType>();
        // upgrade slots are kept by the id of the first upgrade bought in them
        [Data(code = 22, isOptional = true)] public List<int> unlockedUpgrades = new List<int>();
        [Data(code = 23, isOptional = true)] public List<int> selectedUpgrades = new List<int>();
        [Data(code = 24, isOptional = true)] public Dictionary<int, long> ratings = new Dictionary<int, long>();
        [Data(code = 25, isOptional = true)] public int dailyRewardDay;
        [Data(code = 26, isOptional = true)] public int dailyRewardServerDay = -1;
        // client preferences kept with the account; bit N of the bytes is the completion of tutorial N
        [Data(code = 27, isOptional = true)] public byte[] prefs = new byte[0];

        /// <summary>
        /// Hash of the prefs last returned by GetPrefsIfChanged; it has no Data attribute and
        /// starts at 0.
        /// </summary>
        private int _sentPrefsHash;

        /// <summary>
        /// Fills every mate and deck slot first, then sets the starting values. The PowerArmor deck
        /// is replaced by the free deck only when both the free PowerArmor deck and the free-cards
        /// deck are found in DecksDB.
        /// </summary>
        public AccountData()
        {
            for (int i = 0; i < matesData.Length; i++)
            {
                matesData[i] = new MateConfig();
            }
            for (int i = 0; i < decks.Length; i++)
            {
                decks[i] = new AccountDeck();
            }
            // This array replaces the one created by the field initializer.
            cash = OperationsCalculator.CreateCashArray(GameParameters.accountCash0, GameParameters.accountCash1,
                GameParameters.accountCash2, GameParameters.accountCash3, GameParameters.accountCash4);
            heroExperience = GameParameters.accountXp;
            registrationDate = DateTime.UtcNow.ToString("yyyy-MM-dd");
            unlockedArmors.Add(ArmorType.PowerArmor);

            DeckData freeDeck = DecksDB.Get(GameParameters.freeDeckPowerArmor);
            if (freeDeck != null && DecksDB.Get(GameParameters.freeCardsDeckId) != null)
            {
                foreach (KeyValuePair<int, int> pair in DecksDB.GetAccountFreeCards())
                {
                    AccountUtils.AddAccountCard(this, pair.Key, pair.Value);
                }
                decks[(int)ArmorType.PowerArmor] = AccountDeck.FromDictionary(DecksDB.GetAsAccountDeck(freeDeck.id));
            }
        }

        #region cash

        /// <summary>
        /// Adds element by element over the shorter of the two arrays, so extra entries on either
        /// side are ignored; a null amount changes nothing. Example: cash {10, 0, 0, 0, 0} plus {5,
        /// 2} gives {15, 2, 0, 0, 0}.
        /// </summary>
        public void AddCash(int[] amount, AccountUtils.CashOperationType? operationType = null)
        {
            if (amount == null) return;
            for (int i = 0; i < cash.Length && i < amount.Length; i++)
            {
                cash[i] += amount[i];
            }
        }

        /// <summary>
        /// Subtracts over the shorter of the two arrays without checking the balance, so a slot can
        /// go negative; HasEnoughCash is the separate check. The analytics call runs after the
        /// change, and it does not run for a null amount.
        /// </summary>
        public void ChargeCash(int[] amount, AccountUtils.CashOperationType? operationType = null)
        {
            if (amount == null) return;
            for (int i = 0; i < cash.Length && i < amount.Length; i++)
            {
                cash[i] -= amount[i];
            }
            AnalyticsHelper.OnAccountChargeCash(amount, operationType);
        }

        /// <summary>
        /// Stores a clone, so later writes to the caller's array leave the account unchanged; a
        /// null amount throws.
        /// </summary>
        public void SetCash(int[] amount)
        {
            cash = (int[])amount.Clone();
        }

        /// <summary>
        /// Checks only the slots where the price is positive and that exist in both arrays; a null
        /// price counts as affordable. Example: cash {5, 0} and price {5, 3} fail at slot 1.
        /// </summary>
        public bool HasEnoughCash(int[] price)
        {
            if (price == null) return true;
            for (int i = 0; i < cash.Length && i < price.Length; i++)
            {
                if (price[i] > 0 && cash[i] < price[i])
                {
                    return false;
                }
            }
            return true;
        }

        #endregion

        #region decks and cards

        public AccountDeck GetActiveDeck()
        {
            return GetDeck(selectedArmor);
        }

        /// <summary>
        /// Returns null for ArmorType.None or any index outside decks. A null slot is replaced by
        /// an empty deck, so callers get the same stored instance afterwards.
        /// </summary>
        public AccountDeck GetDeck(ArmorType armorType)
        {
            int index = (int)armorType;
            if (index < 0 || index >= decks.Length) return null;
            if (decks[index] == null)
            {
                decks[index] = new AccountDeck();
            }
            return decks[index];
        }

        // Copies of the card the decks need: in one deck, or the most any deck needs (armor = -1).
        public int HowManyCardsUsed(int cardId, int armor = -1)
        {
            if (armor >= 0)
            {
                return armor < decks.Length && decks[armor] != null ? decks[armor].GetCount(cardId) : 0;
            }
            // Example for armor = -1: if the three decks use 2, 0 and 3 copies, the result is 3.
            int result = 0;
            foreach (AccountDeck deck in decks)
            {
                if (deck != null) result = Math.Max(result, deck.GetCount(cardId));
            }
            return result;
        }

        /// <summary>
        /// Returns 0 when the card is not owned.
        /// </summary>
        public int GetCardsCount(int cardId)
        {
            AccountCard card;
            return cardsOwned.TryGetValue(cardId, out card) ? card.count : 0;
        }

        #endregion

        #region upgrades

        /// <summary>
        /// Mate targets read that mate's level from matesData; any other target type uses the
        /// account level.
        /// </summary>
        public int GetLevelOf(UpgradeData.TargetType targetType)
        {
            Mate mate;
            return TryGetMate(targetType, out mate) ? GetMateData(mate).level : level;
        }

        /// <summary>
        /// Like GetLevelOf, mate targets use the mate cap and every other target uses the hero cap.
        /// </summary>
        public int GetMaxLevelOf(UpgradeData.TargetType targetType)
        {
            Mate mate;
            return TryGetMate(targetType, out mate) ? GameParameters.mateMaxLevel : GameParameters.heroMaxLevel;
        }

        public bool IsSuitable(UpgradeSlotData slot, UpgradeData.TargetType targetType)
        {
            return slot != null && GetLevelOf(targetType) >= slot.level;
        }

        /// <summary>
        /// True when some upgrade for this target has a slot whose required level the target has
        /// reached and whose slot is not yet unlocked.
        /// </summary>
        public bool HasAvailableUpgradeSlots(UpgradeData.TargetType targetType)
        {
            int targetLevel = GetLevelOf(targetType);
            foreach (UpgradeData upgrade in UpgradesDB.Iterator())
            {
                if (upgrade.targetType != targetType) continue;
                UpgradeSlotData slot = UpgradeSlotsDB.Get(upgrade);
                if (slot != null && slot.level <= targetLevel && !IsUpgradeSlotUnlocked(upgrade.id))
                {
                    return true;
                }
            }
            return false;
        }

        public bool IsUpgradeSelected(int upgradeId)
        {
            return selectedUpgrades.Contains(upgradeId);
        }

        /// <summary>
        /// A slot is unlocked if either this upgrade or its paired upgrade is in unlockedUpgrades,
        /// because a slot is stored under the id of the first upgrade bought in it; negative ids
        /// never count.
        /// </summary>
        public bool IsUpgradeSlotUnlocked(int upgradeId)
        {
            if (upgradeId < 0) return false;
            if (unlockedUpgrades.Contains(upgradeId)) return true;
            return UpgradesDB.Contains(upgradeId) && unlockedUpgrades.Contains(UpgradesDB.GetPairedUpgrade(upgradeId));
        }

        #endregion

        #region mates and units

        /// <summary>
        /// Indexes matesData directly, so a value outside the Mate range throws; a null entry is
        /// replaced and kept.
        /// </summary>
        public MateConfig GetMateData(Mate mate)
        {
            int index = (int)mate;
            if (matesData[index] == null)
            {
                matesData[index] = new MateConfig();
            }
            return matesData[index];
        }

        /// <summary>
        /// Only mate units are valid here: Hero maps to index -1, which makes the indexing throw.
        /// </summary>
        public MateConfig GetMateData(PlayerUnits unit)
        {
            return GetMateData(PlayerUnitToMate(unit));
        }

        /// <summary>
        /// The hero's id depends on the selected armour, and an armour outside Terminator and Scout
        /// falls back to the PowerArmor prefab. None gives 0.
        /// </summary>
        public int GetPlayerUnitDataId(PlayerUnits unit)
        {
            switch (unit)
            {
                case PlayerUnits.Hero:
                    switch (selectedArmor)
                    {
                        case ArmorType.Terminator: return GameParameters.prefabTerminator;
                        case ArmorType.Scout: return GameParameters.prefabScout;
                        default: return GameParameters.prefabPowerArmor;
                    }
                case PlayerUnits.MATE_1: return GameParameters.mate1Prefab;
                case PlayerUnits.MATE_2: return GameParameters.mate2Prefab;
                case PlayerUnits.MATE_3: return GameParameters.mate3Prefab;
                case PlayerUnits.MATE_4: return GameParameters.mate4Prefab;
                case PlayerUnits.MATE_5: return GameParameters.mate5Prefab;
                case PlayerUnits.MATE_6: return GameParameters.mate6Prefab;
            }
            return 0;
        }

        public static bool IsMateType(PlayerUnits unit)
        {
            return unit >= PlayerUnits.MATE_1 && unit <= PlayerUnits.MATE_6;
        }

        /// <summary>
        /// Shifts by MATE_1: Mate3 (2) becomes MATE_3 (3).
        /// </summary>
        public static PlayerUnits MateToPlayerUnit(Mate mate)
        {
            return PlayerUnits.MATE_1 + (int)mate;
        }

        /// <summary>
        /// The inverse of MateToPlayerUnit, done without a range check; use IsMateType first when
        /// the unit may be the hero.
        /// </summary>
        public static Mate PlayerUnitToMate(PlayerUnits unit)
        {
            return (Mate)((int)unit - (int)PlayerUnits.MATE_1);
        }

        /// <summary>
        /// Depends on TargetType.Mate1 to Mate6 being consecutive and in the same order as Mate.
        /// </summary>
        public static UpgradeData.TargetType MateToTarget(Mate mate)
        {
            return UpgradeData.TargetType.Mate1 + (int)mate;
        }

        /// <summary>
        /// Mate4 uses Scout armour, Mate5 uses Terminator, and every other mate uses PowerArmor.
        /// </summary>
        public static ArmorType GetMateArmorType(Mate mate)
        {
            switch (mate)
            {
                case Mate.Mate4: return ArmorType.Scout;
                case Mate.Mate5: return ArmorType.Terminator;
                default: return ArmorType.PowerArmor;
            }
        }

        /// <summary>
        /// Returns ArmorType.None for the hero and for None.
        /// </summary>
        public static ArmorType GetMateArmorType(PlayerUnits unit)
        {
            return IsMateType(unit) ? GetMateArmorType(PlayerUnitToMate(unit)) : ArmorType.None;
        }

        /// <summary>
        /// The out value is computed before the range test, so it has no meaning when the method
        /// returns false.
        /// </summary>
        private static bool TryGetMate(UpgradeData.TargetType targetType, out Mate mate)
        {
            mate = (Mate)((int)targetType - (int)UpgradeData.TargetType.Mate1);
            return targetType >= UpgradeData.TargetType.Mate1 && targetType <= UpgradeData.TargetType.Mate6;
        }

        #endregion

        #region unlocks and progress

        public bool IsArmorUnlocked(ArmorType armorType)
        {
            return unlockedArmors.Contains(armorType);
        }

        /// <summary>
        /// Mate1 to Mate5 (indexes 0 to 4) are free; Mate6 (5) counts as unlocked only if its index
        /// is in extraMates.
        /// </summary>
        public bool IsMateUnlocked(Mate mate)
        {
            return (int)mate < FREE_MATES_COUNT || extraMates.Contains((int)mate);
        }

        public bool IsChallengeCompleted(int challengeId)
        {
            return completedChallenges.Contains(challengeId);
        }

        /// <summary>
        /// Only challenge quests that are not victory quests can be reported as completed.
        /// </summary>
        public bool IsChallengeCompleted(QuestEvent questEvent)
        {
            return questEvent.IsChallenge() && !questEvent.IsVictoryQuest() && IsChallengeCompleted(questEvent.challengeId);
        }

        public bool IsHeroReachedMaxLevel()
        {
            return level >= GameParameters.heroMaxLevel;
        }

        /// <summary>
        /// Considers main missions of chapters 3 and lower. It returns false when there are no such
        /// missions, otherwise true only if every one of them is completed.
        /// </summary>
        public bool IsMainCampaignCompleted()
        {
            bool any = false;
            foreach (MissionData mission in MissionsDB.Iterator())
            {
                if (!mission.isMainMission || mission.chapter > 3) continue;
                any = true;
                if (!IsMissionCompleted(mission.id)) return false;
            }
            return any;
        }

        /// <summary>
        /// A mission counts as completed once any one of its challenges is completed.
        /// </summary>
        public bool IsMissionCompleted(int missionId)
        {
            foreach (int challenge in ChallengesDB.GetChallenges(missionId))
            {
                if (IsChallengeCompleted(challenge)) return true;
            }
            return false;
        }

        /// <summary>
        /// A required challenge id of 0 or less means there is no requirement in that slot; a null
        /// mission is never available.
        /// </summary>
        public bool IsMissionAvailable(MissionData mission)
        {
            if (mission == null) return false;
            return (mission.requiredChallenge <= 0 || IsChallengeCompleted(mission.requiredChallenge)) &&
                   (mission.requiredChallenge2 <= 0 || IsChallengeCompleted(mission.requiredChallenge2));
        }

        #endregion

        #region pvp

        public PvpGroupData GetPvpGroup()
        {
            return GetPvpGroup(pvpRating);
        }

        /// <summary>
        /// Picks the group with the highest requiredRating that does not exceed the rating, and
        /// falls back to the lowest group when the rating is below all of them. Example with groups
        /// at 0, 100 and 300: rating 150 gives the 100 group, and rating -5 gives the 0 group. The
        /// result is null only when there are no groups.
        /// </summary>
        public static PvpGroupData GetPvpGroup(int rating)
        {
            PvpGroupData result = null;
            PvpGroupData lowest = null;
            foreach (PvpGroupData group in PvpGroupsDB.Iterator())
            {
                if (lowest == null || group.requiredRating < lowest.requiredRating) lowest = group;
                if (group.requiredRating <= rating && (result == null || group.requiredRating > result.requiredRating))
                {
                    result = group;
                }
            }
            return result ?? lowest;
        }

        // rating points between this group and the next one (-1 in the top group)
        public static int GetPvpGroupRatingScoresCount(int rating)
        {
            // Example with groups at 0, 100 and 300: rating 150 finds the 100 group, the next
            // group is 300, and the result is 200. The result is also -1 when there are no groups.
            PvpGroupData group = GetPvpGroup(rating);
            if (group == null) return -1;
            PvpGroupData next = null;
            foreach (PvpGroupData g in PvpGroupsDB.Iterator())
            {
                if (g.requiredRating > group.requiredRating && (next == null || g.requiredRating < next.requiredRating))
                {
                    next = g;
                }
            }
            return next == null ? -1 : next.requiredRating - group.requiredRating;
        }

        /// <summary>
        /// Compares the id of the group against the configured minimum id, not the rating itself.
        /// </summary>
        public static bool IsLowPvpGroup(int rating)
        {
            PvpGroupData group = GetPvpGroup(rating);
            return group != null && group.id <= GameParameters.pvpMinimumGroupId;
        }

        #endregion

        /// <summary>
        /// Hashes every byte and then the length, starting from 17 with a multiplier of 31. Prefs
        /// {1} give (17*31+1)*31+1 = 16369, and null prefs give 17. When the hash matches the
        /// stored one the method returns null; otherwise it stores the new hash and returns the
        /// array itself, so a second call with no change in between returns null.
        /// </summary>
        public byte[] GetPrefsIfChanged()
        {
            int hash = 17;
            if (prefs != null)
            {
                foreach (byte b in prefs) hash = hash * 31 + b;
                hash = hash * 31 + prefs.Length;
            }
            if (hash == _sentPrefsHash) return null;
            _sentPrefsHash = hash;
            return prefs;
        }

        public override string ToString()
        {
            return "Account(id: " + id + "; name: " + name + "; level: " + level + "; cash: " + ArrayUtils.ToString(cash) + ")";
        }
    }
}
