// Stands in for the billing plug-in's price helpers.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Evrerel.Interface
{
	public static class StoreUtils
	{
		/// <summary>
		/// The saving of price against fullPrice in whole percent, e.g. "$9.99" and "$4.99" give "50%";
		/// null when either price has no number or there is no saving.
		/// </summary>
		public static string GetDiscountString(string fullPrice, string price)
		{
			double full, now;
			if (!TryParsePrice(fullPrice, out full) || !TryParsePrice(price, out now) || now >= full)
				return null;
			return Math.Round((1 - now / full) * 100).ToString(CultureInfo.InvariantCulture) + "%";
		}

		static bool TryParsePrice(string price, out double value)
		{
			value = 0;
			var match = price == null ? Match.Empty : Regex.Match(price, @"\d+([.,]\d+)?");
			return match.Success && double.TryParse(match.Value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
		}
	}
}
