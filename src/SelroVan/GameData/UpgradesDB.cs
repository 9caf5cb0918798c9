/*
 * Loads the "upgrades" table and adds two lazily filled static caches. One pairs each upgrade with
 * another that shares its target and slot index. The other finds the upgrade for a target at a
 * given slot level. OnClear empties both and sets them to null, so the next lookup rebuilds them
 * from the table.
 */
using System;
using System.Collections.Generic;

namespace SelroVan.GameData {
    public class UpgradesDB : AbstractDB<UpgradesDB, UpgradeData> {
        private static Dictionary<int, int> _upgradePairs;
        private static Dictionary<int, UpgradeData> _mateUpgradesBySlots;

        protected override void OnClear() {
            if (_upgradePairs != null) {
                _upgradePairs.Clear();
            }
            if (_mateUpgradesBySlots != null) {
                _mateUpgradesBySlots.Clear();
            }
            _upgradePairs = null;
            _mateUpgradesBySlots = null;
        }

        public override int GetVersion() {
            return 1;
        }

        public override string GetTableName() {
            return "upgrades";
        }

        /// <summary>
        /// Takes the first other upgrade in table order with the same target type and slot index,
        /// and caches both directions. After that, a lookup of either id is a dictionary read.
        /// Throws when there is no such upgrade.
        /// </summary>
        public static int GetPairedUpgrade(int id) {
            if (_upgradePairs == null) {
                _upgradePairs = new Dictionary<int, int>();
            }
            if (_upgradePairs.ContainsKey(id)) {
                return _upgradePairs[id];
            } else {
                var upgrade = Get(id);
                foreach (UpgradeData paired in Iterator()) {
                    if (paired.id == id) {
                        continue;
                    }
                    if (upgrade.targetType != paired.targetType) {
                        continue;
                    }
                    if (upgrade.slotIndex != paired.slotIndex) {
                        continue;
                    }
                    _upgradePairs[id] = paired.id;
                    _upgradePairs[paired.id] = id;
                    return paired.id;
                }
                throw new Exception("No paired upgrade found for id=" + id);
            }
        }

        public static UpgradeData Get(UpgradeData.TargetType target, int level) {
            if (_mateUpgradesBySlots == null) {
                _mateUpgradesBySlots = new Dictionary<int, UpgradeData>();
            }
            // Packs level and target into one key. For example, level 3 with Mate1 (4) gives 34.
            // Targets run 0 to 9, so keys stay distinct for non-negative levels.
            int key = level * 10 + (int)target;
            if (_mateUpgradesBySlots.ContainsKey(key)) {
                return _mateUpgradesBySlots[key];
            } else {
                UpgradeData found = null;
                foreach (UpgradeData upg in Iterator()) {
                    if (upg.targetType != target) {
                        continue;
                    }
                    if (UpgradeSlotsDB.Get(upg).level != level) {
                        continue;
                    }
                    found = upg;
                    break;
                }
                // A miss is cached as null too, so later calls for that key return null without
                // rescanning.
                _mateUpgradesBySlots[key] = found;
                return found;
            }
        }
    }
}
