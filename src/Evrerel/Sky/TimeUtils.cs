using System;

namespace Evrerel.Sky
{
	/// <summary>
	/// Julian dates (UT) and the clock.
	/// </summary>
	public static class TimeUtils
	{
		// JD of 1970-01-01 0h UT.
		const double UnixEpochJD = 2440587.5;

		public static double GetNowJD()
		{
			return UnixEpochJD + (DateTime.UtcNow - DateTime.UnixEpoch).TotalDays;
		}

		public static DateTime JDToUTC(double jd)
		{
			return DateTime.UnixEpoch.AddDays(jd - UnixEpochJD);
		}

		/// <summary>
		/// The UTC date and time of jd, as text.
		/// </summary>
		public static string UtcTime(double jd)
		{
			return JDToUTC(jd).ToString("yyyy-MM-dd HH:mm:ss 'UTC'");
		}

		/// <summary>
		/// The local date and time of jd.
		/// </summary>
		public static DateTime LocalDate(this double jd)
		{
			return JDToUTC(jd).ToLocalTime();
		}

		/// <summary>
		/// Hours the local time zone is ahead of UTC at jd.
		/// </summary>
		public static double LocalZoneHour(double jd)
		{
			return TimeZoneInfo.Local.GetUtcOffset(JDToUTC(jd)).TotalHours;
		}

		/// <summary>
		/// The JD of the local midnight that begins the day of jd.
		/// </summary>
		public static double StartOfDay(double jd)
		{
			double zone = LocalZoneHour(jd) / 24.0;
			return Math.Floor(jd + zone - 0.5) + 0.5 - zone;
		}
	}
}
