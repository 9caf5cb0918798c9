/*
 * Always raised as GamePopupMessage, carrying only the popup text.
 */
namespace SelroVan.GameEvents {
    public class GamePopupMessageEvent : GameEvent {
        public readonly string text;

        public GamePopupMessageEvent(string text) : base(GameEventType.GamePopupMessage) {
            this.text = text;
        }
    }
}
