/*
 * Event that sends the account's achievement states, tagged with EventId.AchievementEvent.
 */
using SelroVan.GameData;

namespace SelroVan.Events {
	public class AchievementEvent : AbstractEvent {
		[DataAttribute(code = 0)]
		public AchievementState[] achievements;

		public AchievementEvent() : base(EventId.AchievementEvent) {}
	}
}
