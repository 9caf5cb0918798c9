/*
 * Base for events about a single unit, under a caller-chosen type.
 */
namespace SelroVan.GameEvents {
    public class GameUnitEvent : GameEvent {
        public readonly ServerUnit unit;

        public GameUnitEvent(GameEventType id, ServerUnit unit) : base(id) {
            this.unit = unit;
        }
    }
}
