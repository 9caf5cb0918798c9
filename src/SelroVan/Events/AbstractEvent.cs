namespace SelroVan.Events {
	/// <summary>
	/// Base of the events the server sends. The id is sent with the event's data, so the receiving side
	/// knows which event class to make of it. An event with id None carries nothing else.
	/// </summary>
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
