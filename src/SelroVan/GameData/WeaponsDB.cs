/*
 * Registers the "weapons" table of WeaponData rows, with GetVersion returning VERSION.
 */
using SelroVan.GameData;
using SelroVan.Utils;

namespace SelroVan.GameData {
    public class WeaponsDB : AbstractDB<WeaponsDB, WeaponData> {

        public const byte VERSION = 1;

        public override int GetVersion() {
            return VERSION;
        }

        public override string GetTableName() {
            return "weapons";
        }
    }
}
