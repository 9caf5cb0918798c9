/*
 * Event carrying the index of a global quest parameter and an int value for it, under a
 * caller-chosen type.
 */
namespace SelroVan.GameEvents {
    public class GameQuestGlobalParameterEvent : GameEvent {
        public readonly int paramIndex;
        public readonly int val;

        public GameQuestGlobalParameterEvent(GameEventType id, int paramIndex, int val) : base(id) {
            this.paramIndex = paramIndex;
            this.val = val;
        }
    }
}
