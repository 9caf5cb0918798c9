/*
 * Receives game events; LevelData calls it after the quest manager.
 */
namespace SelroVan.GameEvents {
    public interface IGameEventsListener {
        void OnGameEvent(GameEvent e);
    }
}
