/*
 * Game event carrying one ServerUnit.Direction under code 0; the parameterless constructor leaves
 * it at the enum default.
 */
using SelroVan.Events;

namespace SelroVan.Events{
	public class UnitChangedDirectionEvent : AbstractGameEvent {
		[DataAttribute(code = 0)]
		public readonly ServerUnit.Direction direction; 
		
		public UnitChangedDirectionEvent(ServerUnit.Direction direction) : base(EventId.UnitChangedDirection) {
			this.direction = direction;
		}
		
		public UnitChangedDirectionEvent() : base(EventId.UnitChangedDirection) {}
	}
	
}
