/*
 * Shared static helpers: day arithmetic on the server clock, random numbers behind a lock, small
 * array and hash helpers, and checks of battle rules on units, cells and cards. GetReward also
 * writes to the account it is given, recording the daily reward day that was granted and the
 * server day it was granted on.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using SelroVan;
using SelroVan.Areas;
using SelroVan.GameData;

public static class GameUtils
{
    /// <summary>
    /// cash holds one summed amount per cash index, and cards holds one entry per card item in the
    /// order the items were granted.
    /// </summary>
    [SendableClass]
    public class CashAndCardsReward
    {
        [Data(code = 0, isOptional = true)]
        public int[] cash;
        [Data(code = 1, isOptional = true)]
        public int[] cards;
    }

    private const long MILLIS_PER_DAY = 86400000L;

    private static readonly System.Random _random = new System.Random();
    private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    #region time

    // milliseconds since 1970-01-01 UTC by this device's clock
    public static long CurrentTime()
    {
        return (long)(DateTime.UtcNow - _epoch).TotalMilliseconds;
    }

    public static long CurrentServerTime()
    {
        // A value of zero or less counts as no server time, so the device clock is used instead.
        long serverTime = ServerRequest.GetCurrentServerTimeInMillisUTC();
        return serverTime > 0 ? serverTime : CurrentTime();
    }

    // days since 1970-01-01 UTC
    public static int CurrentServerDay()
    {
        // Example: 90,000,000 ms is day 1, since a day is 86,400,000 ms.
        return (int)(CurrentServerTime() / MILLIS_PER_DAY);
    }

    // milliseconds left until the next server day
    public static long TimeTillNextDay()
    {
        // Example: at 90,000,000 ms, 3,600,000 ms of the day have passed, so 82,800,000 are left.
        // At exactly midnight a whole day is returned, never zero.
        return MILLIS_PER_DAY - CurrentServerTime() % MILLIS_PER_DAY;
    }

    // seconds since 1970-01-01 UTC when the day starts
    public static long DayToTimeInSeconds(int day)
    {
        // The divisor is a long, so day is widened before the multiply and cannot overflow int;
        // day 2 gives 172,800.
        return day * (MILLIS_PER_DAY / 1000);
    }

    #endregion

    #region generic

    public static int Random(int max)
    {
        lock (_random)
        {
            // System.Random is not thread-safe, so every use goes through this lock. The result is
            // in 0..max-1, or 0 when max is 0 or less.
            return max <= 0 ? 0 : _random.Next(max);
        }
    }

    public static int RandomRange(int min, int max)
    {
        lock (_random)
        {
            return max <= min ? min : _random.Next(min, max);
        }
    }

    public static T Clamp<T>(T value, T min, T max) where T : IComparable<T>
    {
        if (value.CompareTo(min) < 0) return min;
        if (value.CompareTo(max) > 0) return max;
        return value;
    }

    public static void AddToArray<T>(T item, ref T[] array)
    {
        // A new array is built on every call, and a null array becomes a one-item array.
        T[] result = new T[array == null ? 1 : array.Length + 1];
        if (array != null) Array.Copy(array, result, array.Length);
        result[result.Length - 1] = item;
        array = result;
    }

    public static byte[] CalculateMD5Hash(byte[] data)
    {
        using (MD5 md5 = MD5.Create())
        {
            return md5.ComputeHash(data);
        }
    }

    #endregion

    #region game rules

    // targetCell becomes the cell of the target that is hit.
    public static bool CanAttack(ServerUnit attacker, CellData from, ServerUnit target, CardData card,
        ServerUnit.Direction direction, ref CellData targetCell)
    {
        // Checks run in this order: missing inputs, a dead target, the card's own target rule, the
        // area, then each cell of the target. targetCell is written only when true is returned.
        if (attacker == null || from == null || target == null || card == null || target.IsDead())
        {
            return false;
        }
        if (!card.IsValidTarget(attacker, target))
        {
            return false;
        }

        Area area = AreaFactory.Create(card.areaType);
        if (area == null)
        {
            return false;
        }
        area.Init(from.i, from.j, direction, card.MinRange(), card.MaxRange());

        LevelData level = attacker.GetLevelData();
        // A target may cover several cells. The first one inside the area is chosen, provided it
        // has a clear line when the card asks for one; without level data the line check is
        // skipped.
        foreach (CellData cell in target.GetOccupiedCells())
        {
            if (cell == null || !area.IsInside(cell.i, cell.j))
            {
                continue;
            }
            if (card.NeedCheckShootable() && level != null &&
                !BulletTracer.Trace(from.i, from.j, cell.i, cell.j, level.map.IsShootable))
            {
                continue;
            }
            targetCell = cell;
            return true;
        }
        return false;
    }

    public static bool CanUnitOccupyCell(CellData cell, ServerUnit unit)
    {
        if (cell == null || cell.alwaysBusy)
        {
            return false;
        }
        // A free cell is usable unless it is marked busy, and a held cell only by the unit already
        // on it.
        return cell.occupant == null ? !cell.isBusy : cell.occupant == unit;
    }

    public static ServerUnit.Direction GetDirection(CellData from, CellData to)
    {
        int di = to.i - from.i;
        int dj = to.j - from.j;
        // The larger axis wins and ties go to j. From (0,0), (2,2) gives Up, (3,1) gives Right,
        // and the same cell gives Up.
        if (Math.Abs(dj) >= Math.Abs(di))
        {
            return dj >= 0 ? ServerUnit.Direction.Up : ServerUnit.Direction.Down;
        }
        return di > 0 ? ServerUnit.Direction.Right : ServerUnit.Direction.Left;
    }

    public static int GetCreepGroup(int spawnerId)
    {
        return ServerUnit.SPAWNER_GROUP_OFFSET + spawnerId;
    }

    public static int GetMinimalCardRarity(int craftLevel)
    {
        if (!CraftChancesDB.Contains(craftLevel))
        {
            return 0;
        }
        // The index is the rarity: chances [0, 0, 5, 3] give 2. All zeros give the last index, an
        // empty table gives -1 and an unknown craft level gives 0.
        int[] chances = CraftChancesDB.Get(craftLevel).ToSimpleArray();
        for (int i = 0; i < chances.Length; i++)
        {
            if (chances[i] > 0) return i;
        }
        return chances.Length - 1;
    }

    public static int GetMissionMatesCount(MissionData mission)
    {
        if (mission == null)
        {
            return 2;
        }
        if (mission.noMates)
        {
            return 0;
        }
        return mission.forcedMateId != 0 ? 1 : 2;
    }

    public static CashAndCardsReward GetReward(int rewardDay, AccountData account)
    {
        CashAndCardsReward reward = new CashAndCardsReward
        {
            cash = new int[AccountData.CASH_COUNT],
            cards = new int[0]
        };
        foreach (DailyRewardData day in DailyRewardsDB.Iterator())
        {
            // Only the first entry for rewardDay is used. With no entry the reward stays empty,
            // but the account is still updated below.
            if (day.day != rewardDay) continue;

            RewardItemData[] items = RewardManager.ResolveRandomFactors(RewardsDB.TryGetRewards(day.rewardId), account);
            foreach (RewardItemData item in items)
            {
                if (item.IsCash())
                {
                    reward.cash[item.GetCashIndex()] += item.value;
                }
                else if (item.IsCard())
                {
                    AddToArray(item.GetCard(account), ref reward.cards);
                }
            }
            break;
        }
        account.dailyRewardDay = rewardDay;
        account.dailyRewardServerDay = CurrentServerDay();
        return reward;
    }

    // The card of a mate upgrade for the unit's level: one greater card for every
    // GameParameters.mateCardUpgradeLevelCoeff levels above the level of the upgrade's slot.
    public static CardData GetUpgradeCardForUnit(int upgradeLevel, int unitLevel, int cardId)
    {
        CardData card = CardsDB.Get(cardId);
        if (card == null || GameParameters.mateCardUpgradeLevelCoeff <= 0)
        {
            return card;
        }
        // Example with a coefficient of 5: upgrade level 3 and unit level 14 give 11 / 5 = 2
        // steps. A unit below the upgrade level gets the base card.
        int upgrades = Math.Max(0, unitLevel - upgradeLevel) / GameParameters.mateCardUpgradeLevelCoeff;
        for (; upgrades > 0 && card.greaterCardId != 0; upgrades--)
        {
            card = CardsDB.Get(card.greaterCardId);
        }
        return card;
    }

    // tutorial N is done when bit N of the account's preferences is set
    public static bool IsTutorialCompleted(AccountData account, int index)
    {
        if (account == null || account.prefs == null || index < 0)
        {
            return false;
        }
        // Example: index 10 is byte 1, bit 2 (mask 4). An index past the stored bytes reads as not
        // done.
        int byteIndex = index / 8;
        return byteIndex < account.prefs.Length && (account.prefs[byteIndex] & (1 << (index % 8))) != 0;
    }

    #endregion
}
