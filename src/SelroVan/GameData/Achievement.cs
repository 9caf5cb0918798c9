/*
 * Achievement records have a string key, a progress ceiling and a description, and their database
 * uses format version 1 and the table name "achievements".
 */
using System;

namespace SelroVan.GameData {
    public class Achievement : AbstractData {
        [DataAttribute(code = 1, name = "str_id")]
        public readonly String strId;

        [DataAttribute(code = 2, name = "max_progress")]
        public readonly int maxProgress;

        [DataAttribute(code = 3, name = "description")]
        public readonly String description;
    }

    public class AchievementsDB : AbstractDB<AchievementsDB, Achievement> {
        public override int GetVersion() {
            return 1;
        }

        public override string GetTableName() { return "achievements"; }

        /// <summary>
        /// A linear scan with ordinal case-insensitive comparison, so "Win_10" finds "win_10"; it
        /// returns the first match, or null when there is none.
        /// </summary>
        public static Achievement TryGetByStrId(String strId) {
            foreach (var val in AchievementsDB.Iterator()) {
                if (((Achievement)val).strId.Equals(strId, StringComparison.OrdinalIgnoreCase)) {
                    return (Achievement)val;
                }
            }
            return null;
        }
    }
}
