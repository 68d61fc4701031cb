using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia.Rotation;

namespace Evrerel.Sky
{
	/// <summary>
	/// Mean orbital elements (JPL planetary satellite mean elements, J2000, relative to Saturn's
	/// equator: a km, e, argument of pericenter, mean anomaly, inclination, node, period days) and
	/// IAU rotation of Saturn's major moons. Hyperion tumbles; it gets a uniform 13-day spin.
	/// </summary>
	public static class SaturnMoons
	{
		public static IBodyMath mimas { get; } = PrimaryPlanets.Moon(PrimaryPlanets.saturn, 185539, 0.0196, 332.499, 14.848, 1.574, 173.027, 0.942422, 40.66, 83.52, 333.46, 381.9945550);
		public static IBodyMath enceladus { get; } = PrimaryPlanets.Moon(PrimaryPlanets.saturn, 238042, 0.0047, 0.076, 199.686, 0.003, 342.507, 1.370218, 40.66, 83.52, 6.32, 262.7318996);
		public static IBodyMath tethys { get; } = PrimaryPlanets.Moon(PrimaryPlanets.saturn, 294672, 0.0001, 45.202, 243.367, 1.091, 259.842, 1.887802, 40.66, 83.52, 8.95, 190.6979085);
		public static IBodyMath dione { get; } = PrimaryPlanets.Moon(PrimaryPlanets.saturn, 377415, 0.0022, 284.315, 322.232, 0.028, 290.415, 2.736915, 40.66, 83.52, 357.6, 131.5349316);
		public static IBodyMath rhea { get; } = PrimaryPlanets.Moon(PrimaryPlanets.saturn, 527068, 0.0002, 241.619, 179.781, 0.333, 351.042, 4.517500, 40.38, 83.55, 235.16, 79.6900478);
		public static IBodyMath titan { get; } = PrimaryPlanets.Moon(PrimaryPlanets.saturn, 1221865, 0.0288, 180.532, 163.310, 0.306, 28.060, 15.945421, 39.4827, 83.4279, 186.5855, 22.5769768);
		public static IBodyMath hyperion { get; } = PrimaryPlanets.Moon(PrimaryPlanets.saturn, 1500933, 0.0232, 303.178, 86.342, 0.615, 263.847, 21.276609, 40.589, 83.537, 0, 360 / 13.0);
		public static IBodyMath iapetus { get; } = PrimaryPlanets.Moon(PrimaryPlanets.saturn, 3560854, 0.0293, 271.606, 201.789, 8.298, 81.105, 79.330183, 318.16, 75.03, 355.2, 4.5379572);
	}
}
