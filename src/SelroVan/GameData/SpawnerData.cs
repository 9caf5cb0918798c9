/*
 * Holds one spawner quest object: its team, the quest object its units belong to, how many units
 * to spawn, and whether it spawns on start or is a player spawn. It also holds the AI behavior for
 * spawned units. The constructor sets only these scalar values and leaves every list empty. The
 * lists are readonly references, so callers add cells, directions, units, unit levels and weights
 * to those same lists.
 */
using System.Collections.Generic;

namespace SelroVan.GameData {
    public class SpawnerData : QuestObjectData {
        /// <summary>
        /// Separate from the questObjectId passed to the base class.
        /// </summary>
        public readonly int id;

        public readonly int unitsQuestObjectId;

        public readonly int spawnUnitsCount;

        public readonly List<CellData> cells;

        public readonly List<ServerUnit.Direction> directions;

        public readonly List<int> units;

        public readonly List<int> unitsLevel;

        public readonly List<int> unitsWeight;

        public readonly int team;

        public readonly bool spawnOnStart;

        public readonly bool isPlayerSpawn;

        public readonly SelroVan.AI.Brain.BehaviorType aiBehavior;

        public SpawnerData(
            int id,
            int team,
            int unitsQuestObjectId,
            int spawnUnitsCount, 
            bool spawnOnStart, 
            bool isPlayerSpawn,
            int questObjectId, 
            SelroVan.AI.Brain.BehaviorType aiBehavior
        ) : base(questObjectId) {
            this.id = id;
            this.unitsQuestObjectId = unitsQuestObjectId;
            this.team = team;
            this.spawnUnitsCount = spawnUnitsCount;
            this.spawnOnStart = spawnOnStart;
            this.isPlayerSpawn = isPlayerSpawn;
            this.aiBehavior = aiBehavior;
            this.cells = new List<CellData>();
            this.units = new List<int>();
            this.unitsLevel = new List<int>();
            this.unitsWeight = new List<int>();
            this.directions = new List<ServerUnit.Direction>();
        }
    }
}
