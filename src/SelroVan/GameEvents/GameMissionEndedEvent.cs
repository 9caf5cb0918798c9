/*
 * Always raised as MissionEnded; winnerTeam and reward are public fields the creator fills in
 * after construction.
 */
using SelroVan.Events;
namespace SelroVan.GameEvents {
    public class GameMissionEndedEvent : GameEvent {
        public int winnerTeam;
        public MissionCompletedEvent.Reward reward;
        public GameMissionEndedEvent() : base(GameEventType.MissionEnded) {
        }
    }
}
