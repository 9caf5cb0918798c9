/*
 * Defines daily reward records with a string id, a reward id, a day number and a season. The table
 * class loads them from "progressive_rewards".
 */
using UnityEngine;

namespace SelroVan.GameData
{
    public class DailyRewardData : AbstractData
    {
        [DataAttribute(code = 1, name = "str_id")] public string strId;
        [DataAttribute(code = 2, name = "reward_id")] public int rewardId;
        [DataAttribute(code = 3, name = "day")] public int day;
        [DataAttribute(code = 4, name = "season")] public int season;
    }

    public class DailyRewardsDB : AbstractDB<DailyRewardsDB, DailyRewardData>
    {
        public const byte VERSION = 1;

        public override int GetVersion()
        {
            return VERSION;
        }

        public override string GetTableName()
        {
            return "progressive_rewards";
        }

        /// <summary>
        /// The body is empty because this table keeps no side index that would need resetting when
        /// the data is cleared.
        /// </summary>
        protected override void OnClear()
        {
        }
    }
}
