using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia.Rotation;

namespace Evrerel.Sky
{
	/// <summary>
	/// Mean orbital elements (JPL planetary satellite mean elements, J2000, relative to Mars's
	/// equator: a km, e, argument of pericenter, mean anomaly, inclination, node, period days) and
	/// IAU rotation of Mars's moons.
	/// </summary>
	public static class MarsMoons
	{
		public static IBodyMath phobos { get; } = PrimaryPlanets.Moon(PrimaryPlanets.mars, 9376, 0.0151, 150.057, 91.059, 1.075, 207.784, 0.31891023, 317.68, 52.90, 35.06, 1128.8445850);
		public static IBodyMath deimos { get; } = PrimaryPlanets.Moon(PrimaryPlanets.mars, 23458, 0.0002, 260.729, 325.329, 1.788, 24.525, 1.2624407, 316.65, 53.52, 79.41, 285.1618970);
	}
}
