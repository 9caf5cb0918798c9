/*
 * Always raised as SpawnedUnit, and identifies the spawned unit by id rather than by reference.
 */
namespace SelroVan.GameEvents {
    public class GameUnitSpawnEvent : GameEvent {
        public readonly int unitId;

        public GameUnitSpawnEvent(int unitId) : base(GameEventType.SpawnedUnit) {
            this.unitId = unitId;
        }
    }
}
