/*
 * Always raised as GameMessage, carrying a character id and the message text.
 */
namespace SelroVan.GameEvents {
    public class GameMessageEvent : GameEvent {
        public readonly int characterId;
        public readonly string text;

        public GameMessageEvent(int characterId, string text) : base(GameEventType.GameMessage) {
            this.characterId = characterId;
            this.text = text;
        }
    }
}
