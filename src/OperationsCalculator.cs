/*
 * Static formulas for prices, rewards and unit stats, built on GameParameters and the game
 * databases. Costs and gains come back as cash arrays in the layout described below. Most of them
 * have a single nonzero entry, made by Single.
 */
using System;
using SelroVan;
using SelroVan.GameData;
using SelroVan.Operations;

// Cash is an int[5]: credits, parts, revive runes, craft runes, boosters (the order of RewardType).
public static class OperationsCalculator
{
    /// <summary>
    /// Indices into a cash array, in the order described below.
    /// </summary>
    private const int CREDITS = 0;
    private const int PARTS = 1;
    private const int REVIVE_RUNES = 2;
    private const int CRAFT_RUNES = 3;
    private const int BOOSTERS = 4;

    #region cash

    public static int[] CreateCashArray(int credits, int parts, int reviveRunes, int craftRunes, int boosters)
    {
        return new int[] { credits, parts, reviveRunes, craftRunes, boosters };
    }

    public static int GetCredits(int[] cash)
    {
        return Get(cash, CREDITS);
    }

    public static int GetParts(int[] cash)
    {
        return Get(cash, PARTS);
    }

    public static int GetReviveRunes(int[] cash)
    {
        return Get(cash, REVIVE_RUNES);
    }

    public static int GetCraftRunes(int[] cash)
    {
        return Get(cash, CRAFT_RUNES);
    }

    private static int Get(int[] cash, int index)
    {
        // A null array or an index past its end reads as 0.
        return cash != null && index < cash.Length ? cash[index] : 0;
    }

    private static int[] Single(int index, int amount)
    {
        // A fresh array of CASH_COUNT zeros with only the given entry set.
        int[] cash = new int[AccountData.CASH_COUNT];
        cash[index] = amount;
        return cash;
    }

    #endregion

    #region prices

    public static int[] GetArmorUnlockPrice(AccountData.ArmorType armorType)
    {
        // The price grows with the armor's enum value, and negative values count as 0. For
        // example, if armorUnlockPrice is 100, armor value 2 costs 200 credits.
        return Single(CREDITS, GameParameters.armorUnlockPrice * Math.Max(0, (int)armorType));
    }

    public static int[] GetUpgradeSlotCost(UpgradeSlotData slot)
    {
        return Single(CREDITS, slot != null ? slot.price : 0);
    }

    public static int[] GetMateLevelUpPrice(AccountData account, AccountData.Mate mate)
    {
        // The price is the coefficient times the mate's current level.
        return Single(CREDITS, GameParameters.mateLevelUpPriceCoeff * account.GetMateData(mate).level);
    }

    // credits for every started step (GameParameters.instantRestPricesStep seconds) of the rest left
    public static int[] GetInstantRestPrice(int mateLevel, long timeWhenRested)
    {
        long left = timeWhenRested - GameUtils.CurrentTime();
        if (left <= 0)
        {
            return Single(CREDITS, 0);
        }
        // The step is in milliseconds and is at least 1 s. Rounding is up, so any started step is
        // charged. For example, with a 60 s step, 90000 ms left gives 2 steps, and a coefficient
        // of 5 makes it 10 credits.
        long step = Math.Max(1, GameParameters.instantRestPricesStep) * 1000L;
        long steps = (left + step - 1) / step;
        return Single(CREDITS, (int)(steps * GameParameters.instantRestPricesCoeff));
    }

    // seconds a mate of the level rests after a mission
    public static int GetMateRestTime(int mateLevel)
    {
        // A step of at least 1 avoids division by zero. Integer division groups levels: for
        // example, coefficients 3600 and 600 with a level step of 5 give level 12 a rest of 3600 +
        // 600 * 2 = 4800.
        int levelStep = Math.Max(1, GameParameters.mateRestTimeLevelCoeff1);
        return GameParameters.mateRestTimeCoeff1 + GameParameters.mateRestTimeCoeff2 * (mateLevel / levelStep);
    }

    public static int[] GetReviveCost()
    {
        // A revive always costs one revive rune.
        return Single(REVIVE_RUNES, 1);
    }

    #endregion

    #region cash conversion and purchases

    // What a conversion changes: its price in credits, and the bought cash as a negative amount,
    // so that AccountData.ChargeCash both takes the price and gives the pack.
    public static int[] GetCashConversionPack(ConvertCashRequest.CashConversionPack pack)
    {
        int[] cash = GetCashConversionPackCost(pack);
        // For example, a pack priced 50 credits that holds 10 boosters gives 50, 0, 0, 0, -10.
        cash[GetCashConversionPackIndex(pack)] -= GetCashConversionPackSize(pack);
        return cash;
    }

    public static int[] GetCashConversionPackCost(ConvertCashRequest.CashConversionPack pack)
    {
        int price;
        switch (pack)
        {
            case ConvertCashRequest.CashConversionPack.BoosterPack1: price = GameParameters.boostersPack1Price; break;
            case ConvertCashRequest.CashConversionPack.BoosterPack2: price = GameParameters.boostersPack2Price; break;
            case ConvertCashRequest.CashConversionPack.BoosterPack3: price = GameParameters.boostersPack3Price; break;
            case ConvertCashRequest.CashConversionPack.BoosterPack4: price = GameParameters.boostersPack4Price; break;
            case ConvertCashRequest.CashConversionPack.BoosterPack5: price = GameParameters.boostersPack5Price; break;
            case ConvertCashRequest.CashConversionPack.CraftRunesPack1: price = GameParameters.craftRunesPack1Price; break;
            case ConvertCashRequest.CashConversionPack.CraftRunesPack2: price = GameParameters.craftRunesPack2Price; break;
            case ConvertCashRequest.CashConversionPack.CraftRunesPack3: price = GameParameters.craftRunesPack3Price; break;
            case ConvertCashRequest.CashConversionPack.ReviveRunesPack1: price = GameParameters.reviveRunesPack1Price; break;
            case ConvertCashRequest.CashConversionPack.ReviveRunesPack2: price = GameParameters.reviveRunesPack2Price; break;
            case ConvertCashRequest.CashConversionPack.ReviveRunesPack3: price = GameParameters.reviveRunesPack3Price; break;
            // A pack value not listed in the switch throws.
            default: throw new ArgumentException("Unknown cash conversion pack: " + pack);
        }
        return Single(CREDITS, price);
    }

    public static int GetCashConversionPackSize(ConvertCashRequest.CashConversionPack pack)
    {
        switch (pack)
        {
            case ConvertCashRequest.CashConversionPack.BoosterPack1: return GameParameters.boostersPack1Count;
            case ConvertCashRequest.CashConversionPack.BoosterPack2: return GameParameters.boostersPack2Count;
            case ConvertCashRequest.CashConversionPack.BoosterPack3: return GameParameters.boostersPack3Count;
            case ConvertCashRequest.CashConversionPack.BoosterPack4: return GameParameters.boostersPack4Count;
            case ConvertCashRequest.CashConversionPack.BoosterPack5: return GameParameters.boostersPack5Count;
            case ConvertCashRequest.CashConversionPack.CraftRunesPack1: return GameParameters.craftRunesPack1Size;
            case ConvertCashRequest.CashConversionPack.CraftRunesPack2: return GameParameters.craftRunesPack2Size;
            case ConvertCashRequest.CashConversionPack.CraftRunesPack3: return GameParameters.craftRunesPack3Size;
            case ConvertCashRequest.CashConversionPack.ReviveRunesPack1: return GameParameters.reviveRunesPack1Size;
            case ConvertCashRequest.CashConversionPack.ReviveRunesPack2: return GameParameters.reviveRunesPack2Size;
            case ConvertCashRequest.CashConversionPack.ReviveRunesPack3: return GameParameters.reviveRunesPack3Size;
            default: throw new ArgumentException("Unknown cash conversion pack: " + pack);
        }
    }

    private static int GetCashConversionPackIndex(ConvertCashRequest.CashConversionPack pack)
    {
        // This relies on the enum order: booster packs come before craft rune packs, which come
        // before revive rune packs.
        if (pack < ConvertCashRequest.CashConversionPack.CraftRunesPack1) return BOOSTERS;
        if (pack < ConvertCashRequest.CashConversionPack.ReviveRunesPack1) return CRAFT_RUNES;
        return REVIVE_RUNES;
    }

    public static int[] GetCashPack(InappData.Product product)
    {
        int[] cash = new int[AccountData.CASH_COUNT];
        // A product not found in InappsDB gives an array of zeros.
        if (!InappsDB.Contains((int)product))
        {
            return cash;
        }
        InappData inapp = InappsDB.Get(product);
        cash[CREDITS] = inapp.ammount;
        // Credits come from the product's amount, and any cash items in its reward are added to
        // their own entries.
        foreach (RewardItemData item in RewardsDB.TryGetRewards(inapp.rewardId))
        {
            if (item.IsCash())
            {
                cash[item.GetCashIndex()] += item.value;
            }
        }
        return cash;
    }

    #endregion

    #region cards and levels

    public static int[] GetDisassembleReward(int cardId, int count)
    {
        CardData card = CardsDB.Get(cardId);
        if (card == null || count <= 0)
        {
            return Single(PARTS, 0);
        }
        // Each card gives coefficient * (rarity + 1) * level, with level at least 1. For example,
        // coefficient 2, rarity 1 and level 3 give 12 parts per card, so 4 cards give 48.
        int perCard = GameParameters.disassembleCardCoeff * ((int)card.rarity + 1) * Math.Max(1, card.level);
        return Single(PARTS, perCard * count);
    }

    public static int GetHeroXpToNextLevel(int level)
    {
        return LevelExperienceDB.GetExperienceToLevelUp(level);
    }

    public static int GetUnitHealth(int baseHealth, int level, float coeff1, float coeff2)
    {
        // Growth counts from level 1, so level 1 gives baseHealth. For example, base 100 with
        // coefficients 10 and 0.5 at level 5 gives 100 + 40 + 8 = 148.
        int levels = Math.Max(0, level - 1);
        return baseHealth + (int)Math.Round(coeff1 * levels + coeff2 * levels * levels);
    }

    public static float GetRage(ServerUnit unit, int damage)
    {
        if (unit == null || unit.maxHealth <= 0 || damage <= 0 || GameParameters.rageHealthPercent <= 0)
        {
            return 0f;
        }
        // Damage equal to rageHealthPercent percent of max health gives MAX_RAGE. For example, at
        // 20 percent and 1000 max health, 100 damage gives half of MAX_RAGE.
        return ServerUnit.MAX_RAGE * damage * 100f / (unit.maxHealth * GameParameters.rageHealthPercent);
    }

    #endregion
}
