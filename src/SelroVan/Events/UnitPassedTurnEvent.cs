/*
 * Empty game event; its EventId UnitPassedTurn is its entire content.
 */
using SelroVan.Events;

namespace SelroVan.Events{
	public class UnitPassedTurnEvent : AbstractGameEvent {
		
		public UnitPassedTurnEvent() : base(EventId.UnitPassedTurn){
		}
	}
}
