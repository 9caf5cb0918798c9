/*
 * Tracks which units stand in a trigger zone made of cells and raises an EnterTriggerZone event
 * when a movable unit enters. Visit is called with the cell a unit is at and updates the list of
 * units inside, which GetUnitsInZone hands out directly. RemoveUnit drops a unit outright.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameEvents;

namespace SelroVan.GameData {
    public class TriggerZoneData : QuestObjectData {
        public readonly List<CellData> cells;
        private readonly List<ServerUnit> _unitsInZone;
        public bool reactOnLastStep = false;

        public TriggerZoneData(int questObjectId, bool reactOnLastStep) : base(questObjectId) {
            cells = new List<CellData>();
            _unitsInZone = new List<ServerUnit>();
            this.reactOnLastStep = reactOnLastStep;
        }

        public List<ServerUnit> GetUnitsInZone() {
            return _unitsInZone;
        }

        public void RemoveUnit(ServerUnit unit) {
            _unitsInZone.Remove(unit);
        }

        /// <summary>
        /// Returns false for null input, for units without level data and for units that cannot
        /// visit zones. If none of the unit's occupied cells lie in the zone, the unit is removed.
        /// A unit already inside gets false again unless reactOnLastStep is set. Otherwise the unit
        /// is listed once and true is returned; only movable units raise the event, and with
        /// reactOnLastStep only on the last step.
        /// </summary>
        public bool Visit(ServerUnit unit, CellData cell, bool isLastStep = false) {
            if (unit == null || cell == null || unit.GetLevelData() == null || !unit.CanVisitTriggerZone()) {
                return false;
            }

            LevelData level = unit.GetLevelData();
            
			bool wasIn = _unitsInZone.Contains(unit);

			bool occupied = false;

			foreach (var c in unit.GetOccupiedCells(cell)) {
				if (cells.Contains(c)) {
					occupied = true;
					break;
				}
			}

			if (!occupied || (wasIn && !reactOnLastStep)) {
				if (!occupied) {
					_unitsInZone.Remove(unit);
				}
				return false;
			}
			if (!_unitsInZone.Exists (delegate (ServerUnit obj) {
				return obj == unit;
			})) {
				_unitsInZone.Add (unit);
			}

			if (unit.IsMovable ()) {
				if (!reactOnLastStep || isLastStep) {
					level.SendGameEvent (new GameEnterTriggerZoneEvent (GameEventType.EnterTriggerZone, questObjectId, unit));
				}
			}
			return true;
        }
    }
}
