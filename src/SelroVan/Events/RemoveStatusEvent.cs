/*
 * Game event naming a unit and a status by id under codes 0 and 1; the parameterless constructor
 * leaves both at 0.
 */
using SelroVan.Events;

namespace SelroVan.Events{
	public class RemoveStatusEvent : AbstractGameEvent {
		[DataAttribute(code = 0)]
		public readonly int unitId; 
		
		[DataAttribute(code = 1)]
		public readonly int statusId; 
		
		public RemoveStatusEvent(int unitId, int statusId) : base(EventId.RemoveStatus) {
			this.unitId = unitId;
			this.statusId = statusId;
		}
		
		public RemoveStatusEvent() : base(EventId.RemoveStatus) {}
	}
}
