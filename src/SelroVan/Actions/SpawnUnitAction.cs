/*
 * Creates a unit on the target cell. Calculation resolves the unit data id and level, and reserves
 * the next unit id from the level when the spawn is allowed, otherwise it stores -1. Use builds
 * and registers the unit only on the server side, where it also queues a SpawnedUnitEvent and runs
 * the user's spawn checks. On both sides, use sends a GameUnitSpawnEvent with the reserved id, so
 * client and server agree on the id.
 */
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.GameEvents;

namespace SelroVan.Actions
{
    public class SpawnUnitAction : Action
    {
        public enum CardActionParam
        {
            UnitDataId,
            UnitLevel
        }

        private enum SpawnUnitParam
        {
            UnitDataId = 4,
            UnitLevel,
            SpawnedUnitId,
            MaxParam
        }

        public SpawnUnitAction()
        {
        }

        protected override void OnUse()
        {
            // A stored -1 from a refused spawn skips both unit creation and the event.
            int unitId = _parameters[(int)SpawnUnitParam.SpawnedUnitId];

            if (unitId == -1 || _target == null)
            {
                return;
            }

            // the client gets the unit from the SpawnedUnitEvent
            if (_level.isServerSide)
            {
                SpawnUnit(unitId);
            }

            _level.SendGameEvent(new GameUnitSpawnEvent(unitId));
        }

        private void SpawnUnit(int unitId)
        {
            int unitDataId = _parameters[(int)SpawnUnitParam.UnitDataId];
            int unitLevel = _parameters[(int)SpawnUnitParam.UnitLevel];
            // Without a user, the unit joins team 0, has a null owner and keeps whatever facing
            // the constructor gives it.
            int team = _user != null ? _user.team : 0;

            var unit = new ServerUnit(0, unitId, UnitsDB.Get(unitDataId), unitLevel, _level, team);

            unit.SetOwner(_user);
            if (_user != null)
            {
                unit.SetDirection(_user.direction);
            }
            unit.SetCell(_target);

            _level.AddUnit(unit);

            ServerGameLogic logic = _level.GetServerLogic();

            // The SpawnedUnitEvent is queued only when the level has server logic.
            if (logic != null)
            {
                logic.AddTriggeredEvent(new SpawnedUnitEvent(unitId, unit.deckId, unitLevel, unitDataId,
                    _target, team, (int)unit.direction));
            }

            // The user's spawn checks run after the unit has been added to the level.
            if (_user != null)
            {
                _user.CheckAndApplySpawnUnit(unit);
            }
        }

        protected override void OnSetData()
        {

        }

        protected override void OnCalculate()
        {
            int unitDataId = GetParameter((int)CardActionParam.UnitDataId);
            int unitLevel = GetParameter((int)CardActionParam.UnitLevel);

            if (unitLevel <= 0)
            {
                // A card level of 0 or less falls back to the user's level, so card level 0 with a
                // level 3 user spawns a level 3 unit; without a user the level is 1.
                unitLevel = _user != null ? _user.unitLevel : 1;
            }

            _parameters[(int)SpawnUnitParam.UnitDataId] = unitDataId;
            _parameters[(int)SpawnUnitParam.UnitLevel] = unitLevel;
            // GetNextUnitId is called only when CanSpawn succeeds.
            _parameters[(int)SpawnUnitParam.SpawnedUnitId] = CanSpawn(unitDataId) ? _level.GetNextUnitId() : -1;
        }

        private bool CanSpawn(int unitDataId)
        {
            // A missing target cell, a data id of 0 or an id with no entry in UnitsDB refuses the
            // spawn.
            if (_target == null || unitDataId == 0)
            {
                return false;
            }

            UnitData data = UnitsDB.Get(unitDataId);

            if (data == null)
            {
                return false;
            }

            // Grenades, mines, ooze and power-ups may spawn on any target cell. Every other type
            // needs a cell that is neither busy nor occupied.
            bool blocksCell = data.type != ServerUnit.UnitType.Grenade
                              && data.type != ServerUnit.UnitType.Mine
                              && data.type != ServerUnit.UnitType.Ooze
                              && data.type != ServerUnit.UnitType.PowerUp;

            return !blocksCell || (!_target.isBusy && _target.occupant == null);
        }

        protected override int GetMaxParameter()
        {
            return (int)SpawnUnitParam.MaxParam;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return -1;
        }
    }
}
