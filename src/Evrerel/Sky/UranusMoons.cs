using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia.Rotation;

namespace Evrerel.Sky
{
	/// <summary>
	/// Mean orbital elements (JPL planetary satellite mean elements, J2000, relative to Uranus's
	/// equator: a km, e, argument of pericenter, mean anomaly, inclination, node, period days) and
	/// IAU rotation of Uranus's major moons.
	/// </summary>
	public static class UranusMoons
	{
		public static IBodyMath miranda { get; } = PrimaryPlanets.Moon(PrimaryPlanets.uranus, 129900, 0.0013, 68.312, 311.330, 4.338, 326.438, 1.413479, 257.43, -15.08, 30.70, -254.6906892);
		public static IBodyMath ariel { get; } = PrimaryPlanets.Moon(PrimaryPlanets.uranus, 190900, 0.0012, 115.349, 39.481, 0.041, 22.394, 2.520379, 257.43, -15.10, 156.22, -142.8356681);
		public static IBodyMath umbriel { get; } = PrimaryPlanets.Moon(PrimaryPlanets.uranus, 266000, 0.0039, 84.709, 12.469, 0.128, 33.485, 4.144177, 257.43, -15.10, 108.05, -86.8688923);
		public static IBodyMath titania { get; } = PrimaryPlanets.Moon(PrimaryPlanets.uranus, 436300, 0.0011, 284.400, 24.614, 0.079, 99.771, 8.705872, 257.43, -15.10, 77.74, -41.3514316);
		public static IBodyMath oberon { get; } = PrimaryPlanets.Moon(PrimaryPlanets.uranus, 583500, 0.0014, 104.400, 283.088, 0.068, 279.771, 13.463239, 257.43, -15.10, 6.77, -26.7394932);
	}
}
