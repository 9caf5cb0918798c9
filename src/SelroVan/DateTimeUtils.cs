/*
 * Converts dates to and from fixed text formats and counts time in whole milliseconds, or whole
 * days, since the start of year 1. Each millisecond is 10,000 ticks and each day is 86,400,000
 * milliseconds.
 */
using System;
using System.Globalization;

namespace SelroVan
{
	public static class DateTimeUtils
	{
		public const long TICKS_IN_MILLIS = TimeSpan.TicksPerMillisecond;
		public const long MILLISECONDS_IN_DAY = 24 * 3600 * 1000;

		static string FORMAT_YYYY_MM_DD = "yyyy-MM-dd";

		static string FORMAT_YYYY_MM_DD_HH_MM_SS = "yyyy-MM-dd HH:mm:ss";

		static CultureInfo INVARIANT_CULTURE = CultureInfo.InvariantCulture;

		/// <summary>
		/// Formatting passes no culture, so the current culture applies, while the parse methods
		/// use the invariant culture.
		/// </summary>
		public static string ToYYYYMMDD (DateTime date)
		{
			return date.ToString (FORMAT_YYYY_MM_DD);
		}

		public static string ToYYYYMMDD_HHMMSS (DateTime date)
		{
			return date.ToString (FORMAT_YYYY_MM_DD_HH_MM_SS);
		}

		public static DateTime FromYYYMMDD (string dateTimeStr)
		{
			return DateTime.ParseExact (dateTimeStr, FORMAT_YYYY_MM_DD, INVARIANT_CULTURE);
		}

		public static DateTime FromYYYYMMDD_UTC (string dateTimeStr)
		{
			DateTime dateTime = FromYYYMMDD (dateTimeStr);
			// SpecifyKind only relabels the parsed midnight as UTC; the clock value is not
			// shifted.
			DateTime utcDateTime = DateTime.SpecifyKind (dateTime, DateTimeKind.Utc);
			return utcDateTime;
		}

		public static DateTime FromYYYMMDD_hhmmss (string dateTimeStr)
		{
			return DateTime.ParseExact (dateTimeStr, FORMAT_YYYY_MM_DD_HH_MM_SS, INVARIANT_CULTURE);
		}

		/// <summary>
		/// Local or unspecified times are first shifted to UTC, and the divisions then truncate to
		/// whole days. Any time within a UTC day therefore gives that day's number.
		/// </summary>
		public static long GetDayFrom0001YearUTC (DateTime date)
		{
			long timeMillisecondsFrom0001Year = date.ToUniversalTime ().Ticks / TICKS_IN_MILLIS;
			long timeDaysFrom0001Year = timeMillisecondsFrom0001Year / MILLISECONDS_IN_DAY;
			return timeDaysFrom0001Year;
		}

		public static long GetNowDayFrom0001YearUTC ()
		{
			return GetDayFrom0001YearUTC (DateTime.Now);
		}

		public static DateTime MakeUTC (int year, int month, int day, int hours, int minutes, int seconds)
		{
			DateTime date = new DateTime (year, month, day, hours, minutes, seconds);
			date = DateTime.SpecifyKind (date, DateTimeKind.Utc);
			return date;
		}

		public static DateTime DayToDateUTC (long dayFrom0001Year)
		{
			// Reverses GetDayFrom0001YearUTC: 864,000,000,000 ticks per day times the day number
			// gives that day's UTC midnight.
			long ticksPerDay = MILLISECONDS_IN_DAY * TICKS_IN_MILLIS;
			long dateTicks = ticksPerDay * dayFrom0001Year;
			return new DateTime (dateTicks, DateTimeKind.Utc);
		}

		public static long CurrentTimeInMillisUTC ()
		{
			return DateTime.UtcNow.Ticks / TICKS_IN_MILLIS;
		}

		public static long CurrentTimeinMillisLocal ()
		{
			return DateTime.Now.Ticks / TICKS_IN_MILLIS;
		}

		public static long TimeTillNextDayUTC ()
		{
			long current = CurrentTimeInMillisUTC ();
			// Example: at 5 days plus 1,000 ms, current / MILLISECONDS_IN_DAY is 5, so the next
			// day starts at 6 days and the result is 86,399,000 ms.
			long nextDay = (((current / MILLISECONDS_IN_DAY) + 1) * MILLISECONDS_IN_DAY);
			return nextDay - current;
		}
	}
}
