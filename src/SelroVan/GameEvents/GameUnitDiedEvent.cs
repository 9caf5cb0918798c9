/*
 * Unit event for a death that also records the killing unit.
 */
namespace SelroVan.GameEvents {
    public class GameUnitDiedEvent : GameUnitEvent {
        public readonly ServerUnit killer;

        public GameUnitDiedEvent(GameEventType id, ServerUnit unit, ServerUnit killer) : base(id, unit) {
            this.killer = killer;
        }
    }
}
