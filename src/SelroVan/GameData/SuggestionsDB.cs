/*
 * Describes offer rows from the suggestions table and tests whether one is enabled, inside its
 * date window and valid for a store. SuggestionsDB finds a row by string id and returns its reward
 * rows from RewardsDB. SuggestionState is a sendable record keyed only by numeric codes; it
 * carries a suggestion's id, reward, timing, discount, product, image and message.
 */
using System;

namespace SelroVan.GameData
{
	public class Suggestion : AbstractData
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

		public string GetImage() { return image; }
		public string GetMessage() { return message; }
		public InappData.Product GetProduct() { return (InappData.Product)inappId; }
		public DateTime? GetStartDate() { return TryParseDateTime(startDate); }
		public DateTime? GetEndDate() { return TryParseDateTime(endDate); }

		/// <summary>
		/// Null or empty text gives no date, leaving that side of the window open.
		/// </summary>
		DateTime? TryParseDateTime(string str)
		{
			return  (str == null || str.Length == 0)
				? default(DateTime?) : DateTimeUtils.FromYYYMMDD_hhmmss(str);
		}

		/// <summary>
		/// Bounds are inclusive ticks compared with DateTime.Now. A missing start becomes 0 and a
		/// missing end becomes long.MaxValue, so a row with no dates is always active, and a row
		/// with only an end date stays active until that moment.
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
		/// A row stored with Store.NONE is offered in every store.
		/// </summary>
		public bool IsStoreMatches(Store userStore) 
		{
			return (store == Store.NONE) || (store == userStore);
		}
	}

	public class SuggestionsDB : AbstractDB<SuggestionsDB, Suggestion>
	{
		public override int GetVersion() { return 1; }
		public override String GetTableName() { return "suggestions"; }

		/// <summary>
		/// Scans every row and returns the first whose id matches ignoring case by ordinal rules,
		/// else null.
		/// </summary>
		public static Suggestion TryGetByStrId(String strId) {
			foreach (Suggestion suggestion in SuggestionsDB.Iterator()) {
				if (suggestion.strId.Equals(strId, StringComparison.OrdinalIgnoreCase)) {
					return suggestion;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns an empty array rather than throwing when the reward id has no rows.
		/// </summary>
		public static RewardItemData[] TryGetRewards(Suggestion suggestion) 
		{
			return RewardsDB.TryGetRewards(suggestion.rewardId);
		}
	}

	[SendableClassAttribute]
	public class SuggestionState
	{
		[DataAttribute(code = (byte)0)] public long id;
		[DataAttribute(code = (byte)1)] public string strId;
		[DataAttribute(code = (byte)2)] public int rewardId;
		[DataAttribute(code = (byte)3)] public int expirationTimeSec;
		[DataAttribute(code = (byte)4)] public int impressDelaySec;
		[DataAttribute(code = (byte)5)] public int discount;
		[DataAttribute(code = (byte)6)] public InappData.Product product;
		[DataAttribute(code = (byte)7)] public bool canShowImmediately;
		[DataAttribute(code = (byte)8)] public string image;
		[DataAttribute(code = (byte)9)] public string message;
	}
}
