/*
 * Game event with no data fields; its EventId alone identifies it.
 */
using SelroVan.Events;

namespace SelroVan.Events{
	public class PlayerReservedQteTimeEvent : AbstractGameEvent {
		
		public PlayerReservedQteTimeEvent() : base(EventId.PlayerReservedQteTime) {
			
		}
	}
	
}
