/*
 * Event carrying a turn number, under a caller-chosen event type.
 */
namespace SelroVan.GameEvents {
    public class GameTurnEvent : GameEvent {

        public readonly int currentTurn;

        public GameTurnEvent(GameEventType id, int currentTurn) : base(id) {
            this.currentTurn = currentTurn;
        }
    }
}
