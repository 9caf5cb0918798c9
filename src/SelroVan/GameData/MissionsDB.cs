/*
 * Orders main missions into a chain in which each mission follows the mission that holds its
 * required challenge. The first GetMissionsChain call builds the chain from MissionsDB and
 * ChallengesDB rows and caches it in a static list, and later calls return that same list. OnClear
 * drops the list so the next call rebuilds it.
 */
using System;
using System.Collections.Generic;

namespace SelroVan.GameData {
	public class MissionsDB : AbstractDB<MissionsDB, MissionData> {
		public const byte VERSION = 2;

        public MissionsDB() : base() {
        }

        public override int GetVersion() {
            return 2;
        }

        public override String GetTableName() {
            return "missions_view";
        }

        private static List<int> _missionsChain = null;

        protected override void OnClear() {
            if (_missionsChain != null) { _missionsChain.Clear(); }

            _missionsChain = null;
        }

        public static List<int> GetMissionsChain() {
            if (_missionsChain == null) {
                _missionsChain = CreateMissionsChain();
            }

            return _missionsChain;
        }

        private static List<int> CreateMissionsChain() {
            List<int> unclosedMissions = new List<int>();

            foreach (MissionData data in MissionsDB.Iterator()) {
                if (data.requiredChallenge == 0 || !data.isMainMission) {
                    continue;
                }

                MissionsDB.AddMissionRecursively(unclosedMissions, data);
            }

            return unclosedMissions;
        }

        /// <summary>
        /// Places a mission right after its prerequisite, adding the prerequisite's own chain
        /// first; the prerequisite is the mission whose id equals the scene id of the required
        /// challenge. Say mission 1 needs nothing, mission 2 needs a challenge in scene 1, and
        /// mission 3 needs one in scene 2. Processing mission 3 then gives [1], then [1, 2], then
        /// [1, 2, 3]. A later mission with the same prerequisite is inserted ahead of one already
        /// listed.
        /// </summary>
        private static void AddMissionRecursively(List<int> result, MissionData data) {
            if (result.Contains(data.id)) {
                return;
            }

            if (data.requiredChallenge == 0) {
                result.Add(data.id);
                return;
            }

            ChallengeData dataChallenge = ChallengesDB.Get(data.requiredChallenge);
            int closedMissionId = dataChallenge.sceneId;

            if (!result.Contains(closedMissionId)) {
                MissionsDB.AddMissionRecursively(result, MissionsDB.Get(closedMissionId));
            }

            result.Insert(result.IndexOf(closedMissionId) + 1, data.id);

        }

    }
}
