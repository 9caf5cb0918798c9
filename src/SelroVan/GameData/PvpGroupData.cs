/*
 * One pvp_groups row: group and subgroup indexes, the rating needed, the highest hero level
 * allowed and the credits paid for a win.
 */
namespace SelroVan.GameData {
    public class PvpGroupData : AbstractData {
        [DataAttribute(code = (byte)1, name = "group_index")]
        public readonly int groupIndex;

        [DataAttribute(code = (byte)2, name = "subgroup_index")]
        public readonly int subgroupIndex;

        [DataAttribute(code = (byte)3, name = "required_rating")]
        public readonly int requiredRating;

        [DataAttribute(code = (byte)4, name = "max_hero_level")]
        public readonly int maxHeroLevel;

        [DataAttribute(code = (byte)5, name = "victory_credits_reward")]
        public readonly int victoryCreditsReward;

        /// <summary>
        /// Group 0 is league 0; each later group spans five leagues, so group 2, subgroup 3 gives
        /// (2 - 1) * 5 + 3 + 1 = 9.
        /// </summary>
        public int GetLeague() {
            return groupIndex == 0 ? 0 : (groupIndex - 1) * 5 + subgroupIndex + 1;
        }
    }
}
