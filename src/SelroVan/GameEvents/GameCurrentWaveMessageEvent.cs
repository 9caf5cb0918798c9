/*
 * Always raised as GameCurrentWaveMessage; the flag tells whether the current wave is the final
 * one.
 */
namespace SelroVan.GameEvents {
    public class GameCurrentWaveMessageEvent : GameEvent {
        public readonly bool finalWave;

        public GameCurrentWaveMessageEvent(bool finalWave) : base(GameEventType.GameCurrentWaveMessage) {
            this.finalWave = finalWave;
        }
    }
}
