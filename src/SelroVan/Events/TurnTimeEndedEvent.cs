/*
 * Has no data fields, so only its EventId distinguishes it.
 */
using SelroVan.Events;

namespace SelroVan.Events{
	public class TurnTimeEndedEvent : AbstractGameEvent {
		
		public TurnTimeEndedEvent() : base(EventId.TurnTimeEnded) {
			
		}
	}
	
}
