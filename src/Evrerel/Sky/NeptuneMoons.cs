using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia.Rotation;

namespace Evrerel.Sky
{
	/// <summary>
	/// Mean orbital elements (JPL planetary satellite mean elements, J2000: a km, e, argument of
	/// pericenter, mean anomaly, inclination, node, period days; relative to Neptune's equator,
	/// except Nereid's, which are ecliptic) and IAU rotation of Neptune's moons. Triton is
	/// retrograde. Nereid's spin (11.6 h) has no published pole; it gets Neptune's.
	/// </summary>
	public static class NeptuneMoons
	{
		public static IBodyMath triton { get; } = PrimaryPlanets.Moon(PrimaryPlanets.neptune, 354759, 0.0000, 0.0, 264.775, 156.865, 177.608, 5.876854, 299.36, 41.17, 296.53, -61.2572637);
		public static IBodyMath larissa { get; } = PrimaryPlanets.Moon(PrimaryPlanets.neptune, 73548, 0.0014, 226.0, 102.1, 0.205, 18.0, 0.554654, 299.36, 43.45, 179.41, 649.0534470);
		public static IBodyMath proteus { get; } = PrimaryPlanets.Moon(PrimaryPlanets.neptune, 117647, 0.0005, 38.4, 162.6, 0.075, 39.7, 1.122315, 299.27, 42.91, 93.38, 320.7654228);
		public static IBodyMath nereid { get; } = new BodyMath(
			new Evrerel.Astronomy.Planets.Celestia.EllipticalOrbit(5513818 * (1 - 0.7507), 0.7507, 7.090, 335.570, 281.117, 359.341, 360.13619, PrimaryPlanets.J2000),
			PrimaryPlanets.Rotation(299.36, 43.46, 0, 360 / 0.48), BodyMath.EquatorFrame, BodyMath.EclipticFrame);
	}
}
