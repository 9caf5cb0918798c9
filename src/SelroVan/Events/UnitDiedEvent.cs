/*
 * Game event wrapping a single CardUsedEvent under code 0; the parameterless constructor leaves it
 * null.
 */
using SelroVan.Events;

namespace SelroVan.Events{
	public class UnitDiedEvent : AbstractGameEvent {
		[DataAttribute(code = 0)]
		public CardUsedEvent cardUsedEvent; 
		
		public UnitDiedEvent(CardUsedEvent cardUsedEvent) : base(EventId.UnitDied) {
			this.cardUsedEvent = cardUsedEvent;
		}
		
		public UnitDiedEvent() : base(EventId.UnitDied) {}
	}
	
}
