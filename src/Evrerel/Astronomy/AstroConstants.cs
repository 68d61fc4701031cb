namespace Evrerel.Astronomy
{
	public static class AstroConstants
	{
		/// <summary>
		/// Pericenter distance of an orbit, in the unit of its semi-major axis.
		/// </summary>
		public static double Pericenter(double semiMajorAxis, double eccentricity)
		{
			return semiMajorAxis * (1 - eccentricity);
		}
	}
}
