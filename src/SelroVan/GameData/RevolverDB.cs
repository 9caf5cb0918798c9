/*
 * Describes offer rows from revolver_suggestions and decides whether each one may be shown now.
 * Each condition has its own check: the enabled flag, an optional date window, the store, and a
 * challenge window together with a positive weight. RevolverSuggestionsDB finds a suggestion by
 * its string id and resolves its reward rows through RewardsDB.
 */
using System;

namespace SelroVan.GameData
{
	public class RevolverSuggestion : AbstractData
	{
		[DataAttribute(code = (byte)1, name = "str_id")] public readonly string strId;
		[DataAttribute(code = (byte)2, name = "reward_id")] public readonly int rewardId;
		[DataAttribute(code = (byte)3, name = "lifetime_sec")] public readonly int lifetimeSec;
		[DataAttribute(code = (byte)4, name = "impress_delay_sec")] public readonly int impressDelaySec;
		[DataAttribute(code = (byte)5, name = "discount")] public readonly int discount;
		[DataAttribute(code = (byte)5, name = "inapp_id")] public readonly int inappId;
		[DataAttribute(code = (byte)6, name = "start_date")] public readonly String startDate;
		[DataAttribute(code = (byte)7, name = "end_date")] public readonly String endDate;
		[DataAttribute(code = (byte)8, name = "enabled")] public readonly bool enabled;
		[DataAttribute(code = (byte)9, name = "store_id")] public readonly GameData.Store store;
		[DataAttribute(code = (byte)10, name = "image")] public readonly string image;
		[DataAttribute(code = (byte)11, name = "message")] public readonly string message;
		[DataAttribute(code = (byte)12, name = "challenge_from")] public readonly int challengeFrom;
		[DataAttribute(code = (byte)13, name = "challenge_to")] public readonly int challengeTo;
		[DataAttribute(code = (byte)14, name = "weight")] public readonly int weight;
		[DataAttribute(code = (byte)15, name = "cooldown_minutes")] public readonly int cooldownMinutes;

		public string GetImage() { return image; }
		public string GetMessage() { return message; }
		public InappData.Product GetProduct() { return (InappData.Product)inappId; }
		public DateTime? GetStartDate() { return TryParseDateTime(startDate); }
		public DateTime? GetEndDate() { return TryParseDateTime(endDate); }

		/// <summary>
		/// Null or empty text yields no date, which the interval check reads as an open bound.
		/// </summary>
		DateTime? TryParseDateTime(string str)
		{
			return  (str == null || str.Length == 0)
				? default(DateTime?) : DateTimeUtils.FromYYYMMDD_hhmmss(str);
		}

		/// <summary>
		/// A missing start counts as tick 0 and a missing end as long.MaxValue, so a row with
		/// neither date is always active. Both bounds are inclusive and are compared with
		/// DateTime.Now.
		/// </summary>
		public bool IsActiveByDateInterval()
		{
			DateTime? startDate = GetStartDate();
			DateTime? endDate = GetEndDate();

			long intervalStartTicks = startDate.HasValue ? startDate.Value.Ticks : 0;
			long intervalEndTicks = endDate.HasValue ? endDate.Value.Ticks : long.MaxValue;
			long currentTime = DateTime.Now.Ticks;

			return intervalStartTicks <= currentTime && currentTime <= intervalEndTicks;
		}

		public bool IsEnabled()
		{
			return enabled;
		}

		/// <summary>
		/// A row stored with Store.NONE matches every user store.
		/// </summary>
		public bool IsStoreMatches(Store userStore) 
		{
			return (store == Store.NONE) || (store == userStore);
		}

		/// <summary>
		/// When both bounds are zero, challenges are ignored. Otherwise the row is active once
		/// challengeFrom is completed and until challengeTo is completed: with from 10 and to 20,
		/// the completed list [10] is active, while [10, 20] and [] are not. A weight of zero or
		/// less disables the row in every case.
		/// </summary>
		public bool IsActiveByChallengeIntervalAndWeight(System.Collections.Generic.List<int> completedChallenges)
		{
			bool isZeroInterval = ((challengeFrom == 0) && (challengeTo == 0));
			bool isFromCompleted = completedChallenges.Contains(challengeFrom);
			bool isToCompleted = completedChallenges.Contains(challengeTo);
			bool isActiveByChallenges = (isZeroInterval) || (isFromCompleted && (!isToCompleted));
			bool isActiveByWeight = (weight > 0);

			return (isActiveByChallenges && isActiveByWeight);
		}
	}

	public class RevolverSuggestionsDB : AbstractDB<RevolverSuggestionsDB, RevolverSuggestion>
	{
		public override int GetVersion() { return 1; }
		public override String GetTableName() { return "revolver_suggestions"; }

		/// <summary>
		/// Linear scan with ordinal case-insensitive comparison; returns the first match or null.
		/// </summary>
		public static RevolverSuggestion TryGetByStrId(String strId) {
			foreach (RevolverSuggestion suggestion in RevolverSuggestionsDB.Iterator()) {
				if (suggestion.strId.Equals(strId, StringComparison.OrdinalIgnoreCase)) {
					return suggestion;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns an empty array when no reward rows carry this reward id.
		/// </summary>
		public static RewardItemData[] TryGetRewards(RevolverSuggestion suggestion) 
		{
			return RewardsDB.TryGetRewards(suggestion.rewardId);
		}
	}
}
