/*
 * Event naming a quest object; value defaults to -1 when the caller passes none.
 */
namespace SelroVan.GameEvents {
    public class GameQuestObjectEvent : GameEvent {
        public readonly int questObjectId;
        public readonly int value;

        public GameQuestObjectEvent(GameEventType id, int questObjectId, int value = -1) : base(id) {
            this.questObjectId = questObjectId;
            this.value = value;
        }
    }
}
