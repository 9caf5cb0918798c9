/*
 * Registers the "weapons_visual" table and maps a visual id to its gameplay WeaponData.
 */
using SelroVan.GameData;

namespace SelroVan.GameData {
    public class WeaponsVisualDB : AbstractDB<WeaponsVisualDB, WeaponVisualData> {

        public override int GetVersion() {
            return 1;
        }

        public override string GetTableName() {
            return "weapons_visual";
        }

        /// <summary>
        /// Returns null when either the visual row or the WeaponsDB row named by its dataId is
        /// absent.
        /// </summary>
        public static WeaponData GetWeaponData(int id) {
            if (!Contains(id)) {
                return null;
            }
            var visual = Get(id);
            if (WeaponsDB.Contains(visual.dataId)) {
                return WeaponsDB.Get(visual.dataId);
            } else {
                return null;
            }
        }
    }
}
