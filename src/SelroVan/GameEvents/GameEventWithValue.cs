/*
 * Event carrying one int value that is set only at construction.
 */
namespace SelroVan.GameEvents {
    public class GameEventWithValue : GameEvent {

        public GameEventWithValue(GameEventType id, int value) : base(id) {
            this.value = value;
        }

        public int value { get; private set; }
    }
}
