/*
 * Event naming a creep group, with the event type chosen by the caller.
 */
namespace SelroVan.GameEvents {
    public class GameCreepGroupEvent : GameEvent {
        public readonly int creepGroup;

        public GameCreepGroupEvent(GameEventType id, int creepGroup) : base(id) {
            this.creepGroup = creepGroup;
        }
    }
}
