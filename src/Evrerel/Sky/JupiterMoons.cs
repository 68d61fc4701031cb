using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia.Rotation;

namespace Evrerel.Sky
{
	/// <summary>
	/// Mean orbital elements (JPL planetary satellite mean elements, J2000, relative to Jupiter's
	/// equator: a km, e, argument of pericenter, mean anomaly, inclination, node, period days) and
	/// IAU rotation of the Galilean moons.
	/// </summary>
	public static class JupiterMoons
	{
		public static IBodyMath io { get; } = PrimaryPlanets.Moon(PrimaryPlanets.jupiter, 421800, 0.0041, 49.1, 330.9, 0.036, 43.977, 1.762732, 268.05, 64.50, 200.39, 203.4889538);
		public static IBodyMath europa { get; } = PrimaryPlanets.Moon(PrimaryPlanets.jupiter, 671100, 0.0094, 45.0, 345.4, 0.466, 219.106, 3.525463, 268.08, 64.51, 36.022, 101.3747235);
		public static IBodyMath ganymede { get; } = PrimaryPlanets.Moon(PrimaryPlanets.jupiter, 1070400, 0.0013, 198.3, 324.8, 0.177, 63.552, 7.155588, 268.20, 64.57, 44.064, 50.3176081);
		public static IBodyMath callisto { get; } = PrimaryPlanets.Moon(PrimaryPlanets.jupiter, 1882700, 0.0074, 43.8, 87.4, 0.192, 298.848, 16.690440, 268.72, 64.83, 259.51, 21.5710715);
	}
}
