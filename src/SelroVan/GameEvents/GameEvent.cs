/*
 * Base of the game events here: a type id, plus a delay that starts at zero and changes only
 * through SetDelay.
 */
using SelroVan;

namespace SelroVan.GameEvents {
    public class GameEvent {
        public readonly GameEventType id;
        public float delay { get; private set; }

        public GameEvent(GameEventType id) {
            this.id = id;
            this.delay = 0;
        }

        public void SetDelay(float delay) {
            this.delay = delay;
        }
    }
}
