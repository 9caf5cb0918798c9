/*
 * Declares only the pvp_groups table name and version, adding no lookups of its own.
 */
using System;

namespace SelroVan.GameData {
    public class PvpGroupsDB : AbstractDB<PvpGroupsDB, PvpGroupData> {
        public PvpGroupsDB() : base() {
        }

        public override int GetVersion() {
            return 1;
        }

        public override String GetTableName() {
            return "pvp_groups";
        }
    }
}
