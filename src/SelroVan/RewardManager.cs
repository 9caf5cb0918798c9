/*
 * Turns a reward list into concrete items: precalculated items pass through, items with a
 * probability weight compete so that one of them is kept, and each of the rest is resolved.
 * Resolve works on a clone, so the input items are left unchanged.
 */
using System.Collections.Generic;
using SelroVan.GameData;

namespace SelroVan
{
    public static class RewardManager
    {
        private const int PRECALCULATED = -2;

        // Of the weighted items one is picked by weight; credits and parts with a valueMax get a value in range;
        // a random card becomes a card crafted at the item's craft level. Resolved items stay as they are.
        public static RewardItemData[] ResolveRandomFactors(RewardItemData[] rewards, AccountData account)
        {
            List<RewardItemData> result = new List<RewardItemData>();
            if (rewards == null)
            {
                return result.ToArray();
            }

            List<RewardItemData> weighted = new List<RewardItemData>();
            int totalWeight = 0;
            foreach (RewardItemData item in rewards)
            {
                if (item.IsPrecalculatedRandom())
                {
                    result.Add(item);
                }
                else if (item.IsHaveProbabity())
                {
                    weighted.Add(item);
                    totalWeight += item.GetProbabilityWeight();
                }
                else
                {
                    result.Add(Resolve(item, account));
                }
            }

            if (weighted.Count > 0)
            {
                int roll = GameUtils.Random(totalWeight);
                foreach (RewardItemData item in weighted)
                {
                    // Example with weights 2, 5 and 3: a roll of 6 passes the first (6 is at least
                    // 2, leaving 4) and picks the second (4 is below 5). The last item is taken
                    // whenever the roll gets past all the others.
                    if (roll < item.GetProbabilityWeight() || item == weighted[weighted.Count - 1])
                    {
                        result.Add(Resolve(item, account));
                        break;
                    }
                    roll -= item.GetProbabilityWeight();
                }
            }
            return result.ToArray();
        }

        private static RewardItemData Resolve(RewardItemData item, AccountData account)
        {
            RewardItemData resolved = item.Clone();
            if (item.IsCashFromRange())
            {
                // For value 100 and valueMax 150, this calls RandomRange(100, 151).
                resolved.value = GameUtils.RandomRange(item.value, item.valueMax + 1);
            }
            else if (item.type == RewardType.RandomCard)
            {
                resolved.type = RewardType.SpecificCard;
                resolved.value = item.GetCard(account);
            }
            // Clearing the range and setting the weight to PRECALCULATED marks the clone as
            // resolved.
            resolved.valueMax = -1;
            resolved.probabilityWeight = PRECALCULATED;
            return resolved;
        }
    }
}
