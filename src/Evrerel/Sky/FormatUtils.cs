using System;
using System.Globalization;

namespace Evrerel.Sky
{
	/// <summary>
	/// Text for the figures of the info panel. "-" stands for a value that does not exist.
	/// </summary>
	public static class FormatUtils
	{
		static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

		/// <summary>
		/// Hours as 12h 34m 56s.
		/// </summary>
		public static string HourToString(double hours)
		{
			if (double.IsNaN(hours))
				return "-";
			long s = (long)Math.Round(hours * 3600) % (24 * 3600);
			return string.Format("{0}h {1:00}m {2:00}s", s / 3600, s / 60 % 60, s % 60);
		}

		/// <summary>
		/// Degrees as -12° 34' 56" when arc is set; otherwise in the largest unit that is at least
		/// one, with one decimal (12.3°, 45.6', 17.7").
		/// </summary>
		public static string DegreeToString(double degrees, bool arc)
		{
			if (double.IsNaN(degrees) || double.IsInfinity(degrees))
				return "-";
			string sign = degrees < 0 ? "-" : string.Empty;
			double a = Math.Abs(degrees);
			if (!arc)
			{
				if (a >= 1)
					return sign + a.ToString("0.0", Invariant) + "°";
				if (a * 60 >= 1)
					return sign + (a * 60).ToString("0.0", Invariant) + "'";
				return sign + (a * 3600).ToString("0.0", Invariant) + "\"";
			}
			long s = (long)Math.Round(a * 3600);
			return string.Format("{0}{1}° {2:00}' {3:00}\"", sign, s / 3600, s / 60 % 60, s % 60);
		}

		/// <summary>
		/// Latitude or longitude as 12.345° N, with the positive or negative side's letter.
		/// </summary>
		public static string FormatLonLat(double degrees, string positive, string negative, int decimals)
		{
			return Math.Abs(degrees).ToString("F" + decimals, Invariant) + "° " + (degrees < 0 ? negative : positive);
		}

		/// <summary>
		/// A local time of day as 14:05, from a Julian date; "-" when there is none.
		/// </summary>
		public static string FormatTime(double JD, bool local)
		{
			if (double.IsNaN(JD))
				return "-";
			DateTime t = TimeUtils.JDToUTC(JD);
			return (local ? t.ToLocalTime() : t).ToString("HH:mm", Invariant);
		}

		public static string FormatValue(double value)
		{
			return value.ToString("0.##", Invariant);
		}

		public static string FormatDistanceAU(double au)
		{
			return au.ToString(au < 10 ? "0.000" : "0.0", Invariant) + " AU";
		}

		public static string FormatKM(double km)
		{
			return km.ToString("#,0", Invariant) + " km";
		}

		/// <summary>
		/// An orbital period in days, as minutes, hours or days.
		/// </summary>
		public static string FormatPeriod(double days)
		{
			if (days <= 0 || double.IsInfinity(days) || double.IsNaN(days))
				return "-";
			if (days < 1.0 / 24)
				return (days * 1440).ToString("0.#", Invariant) + " min";
			if (days < 2)
				return (days * 24).ToString("0.#", Invariant) + " h";
			return days.ToString("0.##", Invariant) + " days";
		}

		/// <summary>
		/// A period in years; under a year it is given in days.
		/// </summary>
		public static string FormatYears(double years)
		{
			if (years < 1)
				return FormatPeriod(years * 365.25);
			return years.ToString("0.##", Invariant) + " years";
		}
	}
}
