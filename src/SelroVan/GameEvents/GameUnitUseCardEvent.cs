/*
 * Unit event recording a card id and the action number it was used with, under a caller-chosen
 * type.
 */
namespace SelroVan.GameEvents {
    public class GameUnitUseCardEvent : GameUnitEvent {
        public readonly int cardId;
        public readonly int action;

        public GameUnitUseCardEvent(GameEventType id, ServerUnit unit, int cardId, int action) : base(id, unit) {
            this.cardId = cardId;
            this.action = action;
        }
    }
}
