/*
 * Base for game events that can carry an optional array of further events triggered by this one.
 */
using SelroVan.Operations;

namespace SelroVan.Events {
	public abstract class AbstractGameEvent : AbstractEvent {
		[DataAttribute(code = AbstractOperation.KEY_TRIGGERED_EVENTS, isOptional = true)]
		public AbstractGameEvent[] triggeredEvents;

		protected AbstractGameEvent(EventId id) : base(id) {}
	}
}
