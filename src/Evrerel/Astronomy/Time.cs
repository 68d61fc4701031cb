namespace Evrerel.Astronomy
{
	/// <summary>
	/// Astronomical epochs, as Julian dates.
	/// </summary>
	public static class Time
	{
		/// <summary>
		/// 1 January 2000, 12h TT.
		/// </summary>
		public const double J2000 = 2451545.0;
	}
}
