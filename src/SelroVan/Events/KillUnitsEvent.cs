/*
 * Event that kills units by id; the single-id constructor wraps the id in a one-element array, and
 * forGameEvent is sent alongside the ids.
 */
namespace SelroVan.Events {
	public class KillUnitsEvent : AbstractGameEvent {
		[DataAttribute(code = 0)]
		public readonly int[] unitIds;

		[DataAttribute(code = 1)]
		public readonly bool forGameEvent;

		public KillUnitsEvent(int unitId, bool forGameEvent) : this(new int[] { unitId }, forGameEvent) {}

		public KillUnitsEvent(int[] unitIds, bool forGameEvent) : base(EventId.KillUnits) {
			this.unitIds = unitIds;
			this.forGameEvent = forGameEvent;
		}

		public KillUnitsEvent() : base(EventId.KillUnits) {}
	}
}
