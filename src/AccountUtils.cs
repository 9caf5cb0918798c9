/*
 * Static operations that change an AccountData in place: rolling crafted cards, adding and
 * removing owned cards, upgrading cards while keeping decks valid, unlocking upgrade slots, armors
 * and mate levels, resting mates, granting rewards and working out daily rewards and veteran
 * status. Priced operations charge through account.ChargeCash along with a CashOperationType.
 * Removing or upgrading cards trims each deck so it never lists more copies than the account owns,
 * and the Can* checks use the same arithmetic to refuse changes that would leave a deck below
 * GameParameters.minDeckSize.
 */
using System;
using System.Collections.Generic;
using SelroVan.GameData;

// Changes of the account, done the same way by the client (at once, for the screens) and by the server.
public static class AccountUtils
{
    /// <summary>
    /// Chooses which chance table CraftChancesDB.Get returns for a roll.
    /// </summary>
    public enum CraftLevel
    {
        Craft1,
        Craft2,
        Craft3,
        Craft4,
        Booster
    }

    public enum CashOperationType
    {
        CompleteMission,
        ConvertCash,
        DisassembleCard,
        FinishCoolDown,
        FinishMateRest,
        UnlockArmor,
        UnlockUpgradeSlot,
        LevelUpMate
    }

    /// <summary>
    /// Each upgrade uses two copies to make one copy of the greater card, so count upgrades consume
    /// 2 × count copies.
    /// </summary>
    public const int CARDS_PER_UPGRADE = 2;

    #region cards

    // notCommon: the roll may not give a common card (the last card of an all-common booster).
    public static int CreateCard(CraftLevel craftLevel, AccountData account, bool notCommon)
    {
        CraftChanceData chances = CraftChancesDB.Get(craftLevel);
        int[] calculated = chances.ToCalculatedArray();
        int[] simple = chances.ToSimpleArray();

        // If the roll falls under no threshold, rarity stays one past the last table index, and
        // the search below begins there and moves down.
        int rarity = calculated.Length;
        if (notCommon)
        {
            int total = 0;
            // Index 0 is left out of the weights. With simple = [70, 20, 8, 2], total is 30; a
            // roll of 25 passes 20, leaves 5, and 5 < 8 picks rarity 2.
            for (int i = 1; i < simple.Length; i++) total += simple[i];
            if (total > 0)
            {
                int roll = GameUtils.Random(total);
                rarity = simple.Length - 1;
                for (int i = 1; i < simple.Length; i++)
                {
                    if (roll < simple[i])
                    {
                        rarity = i;
                        break;
                    }
                    roll -= simple[i];
                }
            }
            else
            {
                // When every non-common weight is zero, the result falls back to uncommon.
                rarity = (int)CardData.Rarity.UnCommon;
            }
        }
        else
        {
            // The first entry above the roll wins, so calculated acts as running thresholds: with
            // [70, 90, 98, 100], a roll of 93 gives rarity 2.
            int roll = GameUtils.Random(CraftChanceData.MAX_CHANCE);
            for (int i = 0; i < calculated.Length; i++)
            {
                if (roll < calculated[i])
                {
                    rarity = i;
                    break;
                }
            }
        }

        // A rarity with no craftable cards falls back to the next lower one; the method throws
        // only when no rarity down to 0 has any.
        for (int r = rarity; r >= 0; r--)
        {
            List<CardData> cards = GetCraftableCards((CardData.Rarity)r);
            if (cards.Count > 0)
            {
                return cards[GameUtils.Random(cards.Count)].id;
            }
        }
        throw new Exception("No craftable cards for craft level " + craftLevel);
    }

    private static List<CardData> GetCraftableCards(CardData.Rarity rarity)
    {
        List<CardData> result = new List<CardData>();
        foreach (CardData card in CardsDB.Iterator())
        {
            if (card.craftGroup != 0 && card.lesserCardId == 0 && card.rarity == rarity)
            {
                result.Add(card);
            }
        }
        // Sorting by id makes a given random index pick the same card whatever order CardsDB
        // iterates in.
        result.Sort((a, b) => a.id.CompareTo(b.id));
        return result;
    }

    public static void AddAccountCard(AccountData account, int cardId, int count)
    {
        // A zero or negative count adds nothing and creates no entry.
        if (count <= 0) return;
        AccountData.AccountCard card;
        if (!account.cardsOwned.TryGetValue(cardId, out card))
        {
            card = new AccountData.AccountCard { cardId = cardId };
            account.cardsOwned[cardId] = card;
        }
        card.count += count;
    }

    public static void RemoveAccountCards(AccountData account, int cardId, int count)
    {
        AccountData.AccountCard card;
        if (count <= 0 || !account.cardsOwned.TryGetValue(cardId, out card)) return;

        // Example: owning 3, with 3 in a deck, and removing 2 leaves 1 owned, and the loop below
        // takes 2 from that deck. At 0, the owned entry is deleted.
        card.count = Math.Max(0, card.count - count);
        if (card.count == 0)
        {
            account.cardsOwned.Remove(cardId);
        }
        foreach (AccountData.AccountDeck deck in account.decks)
        {
            if (deck == null) continue;
            int extra = deck.GetCount(cardId) - card.count;
            if (extra > 0) deck.Change(cardId, -extra);
        }
    }

    public static bool CanDisassembleCard(AccountData account, int cardId, int count)
    {
        int left = account.GetCardsCount(cardId) - count;
        return left >= 0 && DecksStayComplete(account, cardId, left, 0, 0);
    }

    public static bool CanUpgradeCard(AccountData account, int cardId, int count)
    {
        CardData card = CardsDB.Get(cardId);
        if (card == null || !card.IsUpgradable()) return false;
        // Owning 5 and upgrading 2 leaves 1; owning 3 and upgrading 2 fails.
        int left = account.GetCardsCount(cardId) - CARDS_PER_UPGRADE * count;
        if (left < 0) return false;
        int greaterOwned = account.GetCardsCount(card.greaterCardId) + count;
        return DecksStayComplete(account, cardId, left, card.greaterCardId, greaterOwned);
    }

    /// <summary>
    /// For each non-empty deck, removed is how many copies exceed cardsLeft, and added is how many
    /// replacement copies the account owns but the deck does not yet hold. Example: a 20-card deck
    /// holding 3 copies, with 1 left, loses 2; if 1 greater copy is owned and none is in the deck,
    /// it gains 1, giving 19, which is then compared with the minimum.
    /// </summary>
    private static bool DecksStayComplete(AccountData account, int cardId, int cardsLeft, int replacementId, int replacementOwned)
    {
        foreach (AccountData.AccountDeck deck in account.decks)
        {
            if (deck == null || deck.GetSize() == 0) continue;
            int removed = deck.GetCount(cardId) - cardsLeft;
            if (removed <= 0) continue;
            int added = replacementId != 0 ? Math.Min(removed, Math.Max(0, replacementOwned - deck.GetCount(replacementId))) : 0;
            if (deck.GetSize() - removed + added < GameParameters.minDeckSize)
            {
                return false;
            }
        }
        return true;
    }

    // Returns per armour what changed in that deck: the card with a negative count, the greater card with
    // the added count (an empty list when the deck did not change).
    public static AccountData.AccountDeck[] UpgradeCard2(AccountData account, int cardId, int count)
    {
        CardData card = CardsDB.Get(cardId);
        // One entry per deck slot, in the same order as account.decks, so callers can match
        // changes by index.
        AccountData.AccountDeck[] changes = new AccountData.AccountDeck[account.decks.Length];
        for (int i = 0; i < changes.Length; i++)
        {
            changes[i] = new AccountData.AccountDeck();
        }
        if (card == null || !card.IsUpgradable()) return changes;

        int greaterId = card.greaterCardId;
        int left = Math.Max(0, account.GetCardsCount(cardId) - CARDS_PER_UPGRADE * count);

        AccountData.AccountCard owned;
        if (account.cardsOwned.TryGetValue(cardId, out owned))
        {
            owned.count = left;
            // A card not owned at all gets no entry here, but the greater card is still added
            // below.
            if (left == 0) account.cardsOwned.Remove(cardId);
        }
        AddAccountCard(account, greaterId, count);
        int greaterOwned = account.GetCardsCount(greaterId);

        for (int i = 0; i < account.decks.Length; i++)
        {
            AccountData.AccountDeck deck = account.decks[i];
            if (deck == null) continue;
            int removed = deck.GetCount(cardId) - left;
            if (removed <= 0) continue;

            // Uses the same formula as DecksStayComplete, so a deck that passed CanUpgradeCard
            // ends up at the size that check computed.
            int added = Math.Min(removed, Math.Max(0, greaterOwned - deck.GetCount(greaterId)));
            deck.Change(cardId, -removed);
            if (added > 0) deck.Change(greaterId, added);

            changes[i].cards.Add(new AccountData.DeckCard { cardId = cardId, count = -removed });
            // The greater-card entry is recorded even when added is 0.
            changes[i].cards.Add(new AccountData.DeckCard { cardId = greaterId, count = added });
        }
        return changes;
    }

    public static void ModifyDeck(AccountData account, AccountData.ArmorType armorType, Dictionary<int, int> deckCards)
    {
        int index = (int)armorType;
        // An armor index outside the decks array is ignored; otherwise the whole deck is replaced.
        if (index < 0 || index >= account.decks.Length) return;
        account.decks[index] = AccountData.AccountDeck.FromDictionary(deckCards);
    }

    #endregion

    #region progression

    public static void ApplyUpgrades(AccountData account, int[] upgradeIds)
    {
        foreach (int upgradeId in upgradeIds)
        {
            // Upgrades whose slot is locked are skipped. The paired upgrade is removed first, so
            // at most one of a pair stays selected, and no id is added twice.
            if (!account.IsUpgradeSlotUnlocked(upgradeId)) continue;
            if (UpgradesDB.Contains(upgradeId))
            {
                account.selectedUpgrades.Remove(UpgradesDB.GetPairedUpgrade(upgradeId));
            }
            if (!account.selectedUpgrades.Contains(upgradeId))
            {
                account.selectedUpgrades.Add(upgradeId);
            }
        }
    }

    public static void UnlockUpgradeSlot(AccountData account, UpgradeData.TargetType targetType, int slot, int upgradeId)
    {
        // An already unlocked upgrade is neither charged nor added again; when there is no slot
        // data, the unlock is free.
        if (account.IsUpgradeSlotUnlocked(upgradeId)) return;
        UpgradeData upgrade = UpgradesDB.Get(upgradeId);
        UpgradeSlotData slotData = UpgradeSlotsDB.Get(upgrade);
        if (slotData != null)
        {
            account.ChargeCash(OperationsCalculator.GetUpgradeSlotCost(slotData), CashOperationType.UnlockUpgradeSlot);
        }
        account.unlockedUpgrades.Add(upgradeId);
        ApplyUpgrades(account, new[] { upgradeId });
    }

    public static void LevelUpMate(AccountData account, AccountData.Mate mate, int upgradeId)
    {
        // The price is read before level++, so it is the price for leaving the current level.
        account.ChargeCash(OperationsCalculator.GetMateLevelUpPrice(account, mate), CashOperationType.LevelUpMate);
        account.GetMateData(mate).level++;
        // An upgradeId of 0 unlocks nothing.
        if (upgradeId != 0 && !account.IsUpgradeSlotUnlocked(upgradeId))
        {
            account.unlockedUpgrades.Add(upgradeId);
            ApplyUpgrades(account, new[] { upgradeId });
        }
    }

    public static void UnlockArmor(AccountData account, AccountData.ArmorType armorType)
    {
        if (account.IsArmorUnlocked(armorType)) return;
        account.ChargeCash(OperationsCalculator.GetArmorUnlockPrice(armorType), CashOperationType.UnlockArmor);
        account.unlockedArmors.Add(armorType);

        // Terminator and Scout have their own free decks; every other armor type gets the
        // power-armor deck.
        int freeDeckId = armorType == AccountData.ArmorType.Terminator ? GameParameters.freeDeckTerminator
            : armorType == AccountData.ArmorType.Scout ? GameParameters.freeDeckScout
            : GameParameters.freeDeckPowerArmor;
        DeckData freeDeck = DecksDB.Get(freeDeckId);
        if (freeDeck == null) return;

        // The free deck's cards are always added to the collection, but they become the armor's
        // deck only while that deck is empty.
        Dictionary<int, int> cards = DecksDB.GetAsAccountDeck(freeDeckId);
        foreach (KeyValuePair<int, int> pair in cards)
        {
            AddAccountCard(account, pair.Key, pair.Value);
        }
        AccountData.AccountDeck deck = account.GetDeck(armorType);
        if (deck != null && deck.GetSize() == 0)
        {
            ModifyDeck(account, armorType, cards);
        }
    }

    public static void RetireMates(AccountData account)
    {
        if (account.selectedMates == null) return;
        long now = GameUtils.CurrentTime();
        foreach (AccountData.PlayerUnits unit in account.selectedMates)
        {
            if (!AccountData.IsMateType(unit)) continue;
            AccountData.MateConfig mate = account.GetMateData(unit);
            // The rest time is multiplied by 1000 before it is added to CurrentTime: a rest time
            // of 3600 gives now + 3,600,000.
            mate.timeWhenRested = now + OperationsCalculator.GetMateRestTime(mate.level) * 1000L;
        }
    }

    public static long GetAccountRating(AccountData account, AccountData.PlayerRating rating)
    {
        long value;
        // A rating the account has never had counts as 0.
        return account.ratings.TryGetValue((int)rating, out value) ? value : 0;
    }

    public static void GrantReward(AccountData account, GameUtils.CashAndCardsReward reward)
    {
        if (reward == null) return;
        account.AddCash(reward.cash);
        if (reward.cards != null)
        {
            foreach (int cardId in reward.cards)
            {
                // Each id listed in cards adds one copy, so an id listed twice gives two.
                AddAccountCard(account, cardId, 1);
            }
        }
    }

    // -1 when today's reward was taken; a missed day, or the day after the last, starts the run again.
    public static int GetCurrentDailyReward(AccountData account)
    {
        int today = GameUtils.CurrentServerDay();
        if (account.dailyRewardServerDay == today)
        {
            return -1;
        }
        // Claimed yesterday on day 3 gives day 4; a claim two or more days back restarts at 1;
        // going past the last configured day also wraps to 1.
        int day = account.dailyRewardServerDay == today - 1 ? account.dailyRewardDay + 1 : 1;
        int lastDay = 0;
        foreach (DailyRewardData data in DailyRewardsDB.Iterator())
        {
            lastDay = Math.Max(lastDay, data.day);
        }
        // With no daily reward data at all, nothing is offered.
        if (lastDay == 0)
        {
            return -1;
        }
        return day > lastDay ? 1 : day;
    }

    #endregion

    #region veterans

    // Players in the game for GameParameters.veteranDaysInGame days; the opponent's age is not known.
    public static bool IsVeteran(bool isEnemy)
    {
        AccountData account = ServerRequest.account;
        if (isEnemy || account == null || string.IsNullOrEmpty(account.registrationDate))
        {
            return false;
        }
        DateTime registered;
        // registrationDate must match yyyy-MM-dd exactly; any other text counts as not a veteran.
        if (!DateTime.TryParseExact(account.registrationDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal, out registered))
        {
            return false;
        }
        return (DateTime.UtcNow - registered).TotalDays >= GameParameters.veteranDaysInGame;
    }

    public static bool ShouldNotifyAboutVeteran()
    {
        return ServerRequest.account != null && ServerRequest.account.IsMainCampaignCompleted();
    }

    #endregion
}
