namespace Evrerel.Astronomy.Planets.Celestia.Rotation
{
	/// <summary>
	/// Pluto and Charon around their barycentre (PrimaryPlanets.pluto). Both circle in the plane of
	/// Pluto's equator (IAU pole 132.993, -6.163: inclination 96.163 and node 222.993 on the Earth
	/// mean equator J2000) in 6.3872 days, on opposite sides: separation 19596 km split by the mass
	/// ratio Charon/Pluto = 0.1218. Both rotate synchronously (IAU prime meridians).
	/// </summary>
	public static class PlutoSystem
	{
		const double Period = 6.3872273;
		const double Separation = 19596;
		const double CharonShare = 1 / 1.1218;
		// Argument of latitude of Charon at J2000 (JPL mean elements: w + M).
		const double CharonLatitudeArg = 277.176;

		public static IBodyMath pluto { get; } = Body(Separation * (1 - CharonShare), CharonLatitudeArg + 180, 302.695);
		public static IBodyMath charon { get; } = Body(Separation * CharonShare, CharonLatitudeArg, 122.695);

		static IBodyMath Body(double radius, double latitudeArg, double w0)
		{
			return new BodyMath(new EllipticalOrbit(radius, 0, 96.163, 222.993, 0, latitudeArg, Period, PrimaryPlanets.J2000),
			                    PrimaryPlanets.Rotation(132.993, -6.163, w0, 56.3625225), BodyMath.EquatorFrame, BodyMath.EquatorFrame);
		}
	}
}
