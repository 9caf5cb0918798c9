/*
 * Holds two reward events. GameRewardEvent takes its type from the caller, while
 * GameRewardMessageEvent is always GameRewardMessage and defaults both ids to -1. Both
 * constructors take rewardId before challengeId, the reverse of the field order.
 */
namespace SelroVan.GameEvents {
    public class GameRewardEvent : GameEvent {
        public readonly int challengeId;
        public readonly int rewardId;

        public GameRewardEvent(GameEventType id, int rewardId, int challengeId) : base(id) {
            this.rewardId = rewardId;
            this.challengeId = challengeId;
        }
    }
    public class GameRewardMessageEvent : GameEvent {
        public readonly int challengeId;
        public readonly int rewardId;

        public GameRewardMessageEvent(int rewardId = -1, int challengeId = -1) : base(GameEventType.GameRewardMessage) {
            this.rewardId = rewardId;
            this.challengeId = challengeId;
        }
    }
}
