/*
 * Indexes reward rows as they load, grouping them both by reward name and by reward id, so several
 * rows can share one key. Lookups copy the matching group into a new array and keep row order.
 * OnClear empties both indexes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelroVan.GameData {
    public class RewardsDB : AbstractDB<RewardsDB, RewardItemData> {
        public RewardsDB() : base() {
        }

        private static Dictionary<String, List<RewardItemData>> _rewardsByName = 
			new Dictionary<String, List<RewardItemData>>();
        
		private static Dictionary<int, List<RewardItemData>> _rewardsById =
			new Dictionary<int, List<RewardItemData>>();

		public override int GetVersion() {
            return 1;
        }

        public override String GetTableName() {
            return "rewards_view";
        }

        protected override void OnClear() {
            foreach (KeyValuePair<int, List<RewardItemData>> pair in _rewardsById) {
                pair.Value.Clear();
            }

            foreach (KeyValuePair<String, List<RewardItemData>> pair in _rewardsByName) {
                pair.Value.Clear();
            }

            _rewardsById.Clear();
            _rewardsByName.Clear();
        }

        /// <summary>
        /// Called for each loaded row; the first row for a key creates its list and later rows
        /// append to it.
        /// </summary>
        protected override void ItemAdded(RewardItemData item) {
            if (!_rewardsByName.ContainsKey(item.questId)) {
                _rewardsByName[item.questId] = new List<RewardItemData>();
            }
            _rewardsByName[item.questId].Add(item);

            if (!_rewardsById.ContainsKey(item.rewardId)) {
                _rewardsById[item.rewardId] = new List<RewardItemData>();
            }
            _rewardsById[item.rewardId].Add(item);
        }

        /// <summary>
        /// Tries the name index first and falls back to reading the name as a numeric id, so "42"
        /// with no such name returns the rows of reward id 42. An unknown non-numeric name makes
        /// int.Parse throw, and an unknown id makes the dictionary lookup throw.
        /// </summary>
        public static RewardItemData[] GetRewards(String rewardName) {
            List<RewardItemData> datas;
            if (!_rewardsByName.TryGetValue(rewardName, out datas)) {
				int id = int.Parse (rewardName);
				datas = _rewardsById [id];
			}
            return datas.ToArray();
        }

        public static RewardItemData[] GetRewardsByType(String rewardName, RewardType type) {
            RewardItemData[] datas = RewardsDB.GetRewards(rewardName);
            List<RewardItemData> specificRewards = new List<RewardItemData>();

            foreach (RewardItemData data in datas) {
                if (data.type == type) {
                    specificRewards.Add(data);
                }
            }

            return specificRewards.ToArray();
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown id; TryGetRewards and IsRewardExists let
        /// callers check first.
        /// </summary>
        public static RewardItemData[] GetRewards(int rewardId) {
            return _rewardsById[rewardId].ToArray();
        }

        public static RewardItemData[] TryGetRewards(int rewardId) {
            return (_rewardsById.ContainsKey(rewardId))
				? RewardsDB.GetRewards(rewardId) : new RewardItemData[0];
        }

        public static bool IsRewardExists(int rewardId) {
            return _rewardsById.ContainsKey(rewardId);
        }

        /// <summary>
        /// Copies the dictionary but not its lists, so the returned lists are the same ones the
        /// index uses.
        /// </summary>
        public static Dictionary<int, List<RewardItemData>> GetAllRewards() {
            Dictionary<int, List<RewardItemData>> result =
                new Dictionary<int, List<RewardItemData>>(_rewardsById);

            return result;
        }

    }
}
