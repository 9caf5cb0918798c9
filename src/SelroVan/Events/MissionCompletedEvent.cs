/*
 * Reports a finished mission through an optional nested Reward plus two ladder places, each tagged
 * with a data code. Reward is itself sendable, and its ToString builds a one-line log summary of
 * every field.
 */
using SelroVan.Events;

namespace SelroVan.Events{
	public class MissionCompletedEvent : AbstractEvent {
		
		[DataAttribute(code = 0, isOptional = true)]
		public readonly Reward reward;
	
		[DataAttribute(code = 1, isOptional = true)]
		public readonly int legendaryLadderPlace;
		
		[DataAttribute(code = 2, isOptional = true)]
		public readonly int originalLadderPlace;
		
		/// <summary>
		/// Both ladder places default to 0, the same value they keep after the parameterless
		/// constructor.
		/// </summary>
		public MissionCompletedEvent(Reward reward, int legendaryLadderPlace = 0, int originalLadderPlace = 0) : base(EventId.MissionCompleted) {
			this.reward = reward;
			this.legendaryLadderPlace = legendaryLadderPlace;
			this.originalLadderPlace = originalLadderPlace;
		}
		
		/// <summary>
		/// Assigns none of the readonly fields, so reward stays null and both places stay 0.
		/// </summary>
		public MissionCompletedEvent() : base(EventId.MissionCompleted) {
		}
		
		/// <summary>
		/// Nested payload whose own codes 0–5 start again at 0, independent of the outer event's
		/// codes.
		/// </summary>
		[SendableClass]
		public class Reward {
			[DataAttribute(code = 0)]
			public int xp; 
		
			[DataAttribute(code = 1, isOptional = true)]
			public int[] cash; 

			[DataAttribute(code = 2, isOptional = true)]
			public int[] cards;
			 			
			[DataAttribute(code = 3, isOptional = true)]
			public int[] completedChallenges;
			
			[DataAttribute(code = 4, isOptional = true)]
			public int[] unlockedMissions;
			
			[DataAttribute(code = 5, isOptional = true)]
			public int ratingChange;
			
			public Reward() {
			}
			
			/// <summary>
			/// Appends fields in declaration order and hands cash to GetCashArrayForLogging, so
			/// cash always shows five slots.
			/// </summary>
			public override string ToString() {
				System.Text.StringBuilder stringbuilder = new System.Text.StringBuilder();
				stringbuilder.Append("Reward(");
				stringbuilder.Append("xp: ").Append(this.xp).Append("; ");
				stringbuilder.Append(GetCashArrayForLogging()).Append("; ");
				stringbuilder.Append("cards").Append(ArrayUtils.ToString(this.cards)).Append("; ");
				stringbuilder.Append("completedChallenges").Append(ArrayUtils.ToString(this.completedChallenges)).Append("; ");
				stringbuilder.Append("unlockedMissions").Append(ArrayUtils.ToString(this.unlockedMissions)).Append("; ");
				stringbuilder.Append("ratingChange: ").Append(this.ratingChange).Append(";");
				stringbuilder.Append(")");
				return stringbuilder.ToString();
			}
			
			public string GetCashArrayForLogging() {
				System.Text.StringBuilder stringbuilder = new System.Text.StringBuilder();
				stringbuilder.Append("cash(");
				// Always prints exactly five slots: a null or short cash array prints 0 for the
				// missing ones, and entries past index 4 are dropped. For example, cash {10, 20}
				// gives delta_cash0: 10; delta_cash1: 20; delta_cash2: 0; and so on up to
				// delta_cash4.
				for (int i = 0; i < 5; ++i) {
					if (i > 0) {
						stringbuilder.Append(" ");
					}
					stringbuilder.Append("delta_cash").Append(i).Append(": ").Append((cash == null || i >= cash.Length ? 0 : cash[i])).Append(";");
				}
				stringbuilder.Append(")");
				return stringbuilder.ToString();
			}
			
		}
	}
	
}
