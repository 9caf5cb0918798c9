/*
 * Event pairing a rating id with an int value, raised under whichever GameEventType the caller
 * passes.
 */
using SelroVan;

namespace SelroVan.GameEvents {
    public class GameChangeRatingEvent : GameEvent {
        public readonly int ratingId;
        public readonly int value;

        public GameChangeRatingEvent(GameEventType id, int ratingId, int value) : base(id) {
            this.ratingId = ratingId;
            this.value = value;
        }
    }
}
