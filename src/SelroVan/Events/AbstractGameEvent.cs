using SelroVan.Operations;

namespace SelroVan.Events {
	/// <summary>
	/// An event of a running game. It may carry the events it triggered, which the client plays after it.
	/// </summary>
	public abstract class AbstractGameEvent : AbstractEvent {
		[DataAttribute(code = AbstractOperation.KEY_TRIGGERED_EVENTS, isOptional = true)]
		public AbstractGameEvent[] triggeredEvents;

		protected AbstractGameEvent(EventId id) : base(id) {}
	}
}
