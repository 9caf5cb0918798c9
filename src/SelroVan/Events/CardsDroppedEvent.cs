/*
 * Event that lists the card ids dropped and the card ids drawn, keeping the arrays passed in
 * rather than copies of them.
 */
namespace SelroVan.Events {
	public class CardsDroppedEvent : AbstractGameEvent {
		[DataAttribute(code = 0)]
		public readonly int[] cardsDropped;

		[DataAttribute(code = 1)]
		public readonly int[] cardsDrawed;

		public CardsDroppedEvent(int[] cardsDropped, int[] cardsDrawed) : base(EventId.CardsDropped) {
			this.cardsDropped = cardsDropped;
			this.cardsDrawed = cardsDrawed;
		}

		public CardsDroppedEvent() : base(EventId.CardsDropped) {}
	}
}
