namespace Evrerel.MathLib
{
	/// <summary>
	/// The range of Julian dates the program shows.
	/// </summary>
	public static class Date
	{
		/// <summary>
		/// 1 January 1000, 0h UT (Gregorian).
		/// </summary>
		public const double FromJD = 2086302.5;

		/// <summary>
		/// 1 January 3000, 0h UT.
		/// </summary>
		public const double ToJD = 2816787.5;
	}
}
