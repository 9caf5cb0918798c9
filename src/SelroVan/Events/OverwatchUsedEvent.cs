/*
 * Game event that wraps a CardUsedEvent together with an equipment slot index and an ammo count,
 * under fixed data codes 0–2.
 */
using SelroVan.Events;

namespace SelroVan.Events{
	public class OverwatchUsedEvent : AbstractGameEvent {
		[DataAttribute(code = 0)]
		public CardUsedEvent cardUsedEvent; 
		
		[DataAttribute(code = 1)]
		public int equipSlotIndex; 
		
		[DataAttribute(code = 2)]
		public int currentAmmoCapacity; 
		
		public OverwatchUsedEvent(CardUsedEvent cardUsedEvent, int equipSlotIndex, int currentAmmoCapacity) : base(EventId.OverwatchUsed) {
			this.cardUsedEvent = cardUsedEvent;
			this.equipSlotIndex = equipSlotIndex;
			this.currentAmmoCapacity = currentAmmoCapacity;
		}
		
		public OverwatchUsedEvent() : base(EventId.OverwatchUsed) {}
	}
	
}
