/*
 * Maps a level to the experience value of the row that covers it, using rows from the
 * level_experience table. The first query copies all rows into a static list sorted by level.
 * OnClear discards that list, so the next query rebuilds it from the reloaded rows.
 */
using System;
using System.Collections.Generic;

namespace SelroVan.GameData {
    public class LevelExperienceDB : AbstractDB<LevelExperienceDB, LevelExperienceData> {
        public LevelExperienceDB() : base() {
        }

        public override int GetVersion() {
            return 1;
        }

        public override String GetTableName() {
            return "level_experience";
        }

        private static List<LevelExperienceData> _levelExpSorted;

        protected override void OnClear() {
            if (_levelExpSorted != null) {
                _levelExpSorted.Clear();
            }

            _levelExpSorted = null;
        }

        /// <summary>
        /// Picks the row with the highest level not above the given one and returns its experience,
        /// or 1 when every row's level is higher. With rows at levels 1, 5 and 10, level 7 matches
        /// row 5 because 7 &lt; 10, and level 12 matches row 10 because it is the last row.
        /// </summary>
        public static int GetExperienceToLevelUp(int level) {
            if (_levelExpSorted == null) { CreateSortedData(); }

            int result = 1;
            for (int i = 0; i < _levelExpSorted.Count; i++) {
                if (level >= _levelExpSorted[i].level) {
                    if (i == _levelExpSorted.Count - 1 || level < _levelExpSorted[i + 1].level) {
                        result = _levelExpSorted[i].experience;
                    }
                }
            }

            return result;
        }

        private static void CreateSortedData() {
            _levelExpSorted = new List<LevelExperienceData>();

            foreach (LevelExperienceData data in Iterator()) {
                _levelExpSorted.Add(data);
            }

            _levelExpSorted.Sort((LevelExperienceData data1, LevelExperienceData data2) => {
                return data1.level.CompareTo(data2.level);
            });
        }
    }
}
