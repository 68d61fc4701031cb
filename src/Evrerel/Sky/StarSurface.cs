namespace Evrerel.Sky
{
	/// <summary>
	/// Sizes of a star model.
	/// </summary>
	public static class StarSurface
	{
		/// <summary>
		/// A star model's radius: the Sun's, in Earth radii.
		/// </summary>
		public static float BaseStarSize
		{
			get { return 109.2f; }
		}

		/// <summary>
		/// The highest level of detail of a star's resources.
		/// </summary>
		public const int MAX_LODS = 5;
	}
}
