/*
 * Quest-object event that also records which unit entered the zone; its value stays at the base
 * default of -1.
 */
namespace SelroVan.GameEvents {
    public class GameEnterTriggerZoneEvent : GameQuestObjectEvent {
        public readonly ServerUnit unit;
        public GameEnterTriggerZoneEvent(GameEventType id, int questObjectId, ServerUnit unit) : base(id, questObjectId) {
            this.unit = unit;
        }
    }
}
