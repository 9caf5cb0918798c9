/*
 * Loads challenge records from the "challenges" table and keeps a static index from scene id to
 * the ids of the challenges in that scene. ItemAdded fills the index as each record arrives, and
 * OnClear empties it. GetChallenges reads the index by mission id, so mission ids and scene ids
 * share one key space.
 */
using System.Collections.Generic;

namespace SelroVan.GameData
{
    public class ChallengesDB : AbstractDB<ChallengesDB, ChallengeData>
    {
        public const byte VERSION = 1;

        private static Dictionary<int, List<int>> _challengesByMission = new Dictionary<int, List<int>>();

        public override int GetVersion()
        {
            return VERSION;
        }

        public override string GetTableName()
        {
            return "challenges";
        }

        protected override void OnClear()
        {
            // Each list is emptied before the map is cleared, so a list a caller still holds also
            // becomes empty.
            foreach (KeyValuePair<int, List<int>> pair in _challengesByMission)
            {
                pair.Value.Clear();
            }
            _challengesByMission.Clear();
        }

        protected override void ItemAdded(ChallengeData item)
        {
            if (!_challengesByMission.ContainsKey(item.sceneId))
            {
                _challengesByMission[item.sceneId] = new List<int>();
            }
            // Ids are appended in the order records are added, and a repeated record adds its id
            // again.
            _challengesByMission[item.sceneId].Add(item.id);
        }

        /// <summary>
        /// An unknown id stores and returns a new empty list. Callers never get null, and records
        /// added later for that id show up in the list they hold.
        /// </summary>
        public static List<int> GetChallenges(int missionId)
        {
            if (!_challengesByMission.ContainsKey(missionId))
            {
                _challengesByMission[missionId] = new List<int>();
            }
            return _challengesByMission[missionId];
        }
    }
}
