using System;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// A Julian date split into calendar date and time of day in the local time zone, as the
	/// calendar's list shows them: the Gregorian calendar throughout; years are astronomical
	/// (0 = 1 BC).
	/// </summary>
	public class TimeStruct
	{
		static readonly string[] MonthNames = { "Jan", "Feb", "Mar", "Apr", "May", "Jun", "Jul", "Aug", "Sep", "Oct", "Nov", "Dec" };

		public TimeStruct(double jd)
		{
			jd += TimeUtils.LocalZoneHour(jd) / 24;
			// Rounded to the minute; the carry can move the date to the next day.
			double minutes = Math.Round((jd + 0.5 - Math.Floor(jd + 0.5)) * 1440);
			double z = Math.Floor(jd + 0.5) + Math.Floor(minutes / 1440);
			minutes %= 1440;
			double alpha = Math.Floor((z - 1867216.25) / 36524.25);
			double a = z + 1 + alpha - Math.Floor(alpha / 4);
			double b = a + 1524;
			double c = Math.Floor((b - 122.1) / 365.25);
			double d = Math.Floor(365.25 * c);
			double e = Math.Floor((b - d) / 30.6001);
			Day = (int)(b - d - Math.Floor(30.6001 * e));
			Month = (int)(e < 14 ? e - 1 : e - 13);
			Year = (int)(Month > 2 ? c - 4716 : c - 4715);
			Hour = (int)(minutes / 60);
			Minute = (int)(minutes % 60);
		}

		public int Year { get; private set; }
		public int Month { get; private set; }
		public int Day { get; private set; }
		public int Hour { get; private set; }
		public int Minute { get; private set; }

		public double JD
		{
			get { return ToUT(ToJD(Year, Month, Day) + (Hour * 60 + Minute) / 1440.0); }
		}

		/// <summary>
		/// The Julian date (UT) of a local one.
		/// </summary>
		internal static double ToUT(double localJD)
		{
			return localJD - TimeUtils.LocalZoneHour(localJD - TimeUtils.LocalZoneHour(localJD) / 24) / 24;
		}

		/// <summary>
		/// The local Julian date of the start of that day.
		/// </summary>
		internal static double ToJD(int year, int month, int day)
		{
			double y = year;
			double m = month;
			if (month <= 2)
			{
				y -= 1;
				m += 12;
			}
			double century = Math.Floor(y / 100);
			double b = 2 - century + Math.Floor(century / 4);
			return Math.Floor(365.25 * (y + 4716)) + Math.Floor(30.6001 * (m + 1)) + day + b - 1524.5;
		}

		internal static int DaysInMonth(int year, int month)
		{
			return month == 12 ? (int)(ToJD(year + 1, 1, 1) - ToJD(year, 12, 1)) : (int)(ToJD(year, month + 1, 1) - ToJD(year, month, 1));
		}

		/// <summary>
		/// Like "Mar 5, 2024 3:07 PM" with useAmPm, else "Mar 5, 2024 15:07".
		/// </summary>
		public string Format(bool useAmPm)
		{
			string date = string.Format("{0} {1}, {2}", MonthNames[Month - 1], Day, Year);
			if (!useAmPm)
			{
				return string.Format("{0} {1}:{2:00}", date, Hour, Minute);
			}
			int hour12 = Hour % 12 == 0 ? 12 : Hour % 12;
			return string.Format("{0} {1}:{2:00} {3}", date, hour12, Minute, Hour < 12 ? "AM" : "PM");
		}
	}
}
