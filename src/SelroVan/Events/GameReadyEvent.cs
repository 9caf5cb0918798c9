/*
 * Event that starts a game: it carries the mission id, the team of the receiver and optional
 * extras (a per-team bool map, a random number, and precalculated challenge reward lists keyed by
 * int). In PvP it also carries OpponentData with the opponent's name, rating, legendary place and
 * deck as card ids. OpponentData is itself marked sendable, so it is serialized as a nested object
 * with its own data codes.
 */
using System.Collections.Generic;
using SelroVan.GameData;

namespace SelroVan.Events {
	public class GameReadyEvent : AbstractEvent {
		[DataAttribute(code = 0)]
		public int missionId;

		[DataAttribute(code = 1)]
		public int team;

		[DataAttribute(code = 2, isOptional = true)]
		public Dictionary<int, bool> teamsHumanity;

		// Set in PvP only
		[DataAttribute(code = 3, isOptional = true)]
		public OpponentData opponentData;

		[DataAttribute(code = 4, isOptional = true)]
		public int randomNumber;

		[DataAttribute(code = 5, isOptional = true)]
		public Dictionary<int, List<RewardItemData>> precalculatedChallengeRewards;

		public GameReadyEvent() : base(EventId.GameReady) {}

		[SendableClass]
		public class OpponentData {
			[DataAttribute(code = 0)]
			public string name;

			[DataAttribute(code = 1)]
			public int pvpRating;

			[DataAttribute(code = 2, isOptional = true)]
			public int legendaryPlace;

			[DataAttribute(code = 3)]
			public int[] deck;

			public override string ToString() {
				return "OpponentData(name: " + name + "; pvpRating: " + pvpRating + "; legendaryPlace: " + legendaryPlace + "; deck" + ArrayUtils.ToString(deck) + ")";
			}
		}
	}
}
