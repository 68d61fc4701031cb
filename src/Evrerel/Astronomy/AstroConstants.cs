namespace Evrerel.Astronomy
{
	public static class AstroConstants
	{
		public const double AU = 149597870.7;   // km

		/// <summary>
		/// Pericenter distance in km of an orbit whose semi-major axis is given in AU.
		/// </summary>
		public static double Pericenter(double semiMajorAxis, double eccentricity)
		{
			return semiMajorAxis * (1 - eccentricity) * AU;
		}
	}
}
