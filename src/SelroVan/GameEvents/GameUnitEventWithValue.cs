/*
 * Unit event carrying one extra int that is set only at construction.
 */
namespace SelroVan.GameEvents {
    public class GameUnitEventWithValue : GameUnitEvent {

        public GameUnitEventWithValue(GameEventType id, ServerUnit unit, int value) : base(id, unit) {
            this.value = value;
        }

        public int value { get; private set; }
    }
}
