/*
 * Base for sendable events: it carries the event's EventId under the reserved key 255, and the
 * parameterless constructor sets it to None.
 */
namespace SelroVan.Events {
	[SendableClass]
	public class AbstractEvent {
		public const byte KEY_EVENT_ID = 255;

		[DataAttribute(code = KEY_EVENT_ID)]
		public readonly EventId id;

		public AbstractEvent(EventId id) {
			this.id = id;
		}

		public AbstractEvent() : this(EventId.None) {}
	}
}
