using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// A halo orbit about a Sun-planet balance point, relative to the planet (Earth radii). The
	/// centre lies on the Sun-planet line at center times the planet's distance from the Sun
	/// (GetCenter may change it with time); the craft circles it with the given radius (GetRadius)
	/// in the plane across that line, once per period days (negative: the other way round),
	/// starting at phase (radians) at startJD.
	/// </summary>
	public class HaloBodyMath : BaseBodyMath
	{
		readonly IBodyMath planet;
		readonly double startJD;
		readonly double center;
		readonly double radius;
		readonly double period;
		readonly double phase;

		public Func<double, double> GetCenter { get; set; }
		public Func<double, double> GetRadius { get; set; }

		public HaloBodyMath(IBodyMath planet, double startJD, double center, double radius, double period, double phase = 0)
		{
			this.planet = planet;
			this.startJD = startJD;
			this.center = center;
			this.radius = radius;
			this.period = period;
			this.phase = phase;
		}

		protected override Vector3D Position(double jd)
		{
			Vector3D fromSun = planet.GetPosition(jd);
			double c = GetCenter != null ? GetCenter(jd) : center;
			double r = GetRadius != null ? GetRadius(jd) : radius;
			Vector3D side = Vector3D.Cross(fromSun, Vector3D.up).normalized;
			double a = 2 * Math.PI * (jd - startJD) / period + phase;
			return fromSun * (c - 1) + (side * Math.Cos(a) + Vector3D.up * Math.Sin(a)) * r;
		}

		public override double OrbitPeriod(double jd)
		{
			return Math.Abs(period);
		}
	}
}
