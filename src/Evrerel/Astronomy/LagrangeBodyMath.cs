using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// A craft near a Lagrange point of a body and the Sun, relative to the Sun (Earth radii): the
	/// point on the Sun-body line (L1 inside, L2 outside, scaled by factor) plus GetDeviation.
	/// </summary>
	public class LagrangeBodyMath : BaseBodyMath
	{
		// Earth mass over Sun mass (IAU: Sun/Earth = 332946.0487).
		public static double EarthToSunMassRatio { get { return 1 / 332946.0487; } }

		// Period of the motion about L1/L2 of the Sun-Earth system, days.
		const double LissajousPeriod = 178;

		readonly IBodyMath sun;
		readonly IBodyMath body;
		readonly double coefficient;

		public Func<double, Vector3D> GetDeviation { get; set; }

		public LagrangeBodyMath(IBodyMath sun, IBodyMath body, double massRatio, double factor, int lagrange)
		{
			this.sun = sun;
			this.body = body;
			coefficient = PosCoef(massRatio, lagrange) * factor;
		}

		/// <summary>
		/// Distance of L1 (1) or L2 (2) from the Sun over the body's distance, from the Hill
		/// radius (massRatio / 3)^(1/3).
		/// </summary>
		public static double PosCoef(double massRatio, int lagrange)
		{
			double hill = Math.Pow(massRatio / 3, 1.0 / 3);
			return lagrange == 2 ? 1 + hill : 1 - hill;
		}

		/// <summary>
		/// A Lissajous figure about the point, from startJD on: amplitude alongY (Earth radii) along
		/// the body's motion and alongZ across the ecliptic, plus alongX times alongY on the Sun
		/// line; phase in degrees; the frequencies scale the 178-day base period on each axis.
		/// </summary>
		public Vector3D LissajoisDeviation(double jd, double startJD, double alongY, double alongZ, double phase,
		                                   double frequencyY, double frequencyZ, double alongX)
		{
			Vector3D radial = RelativePosition(sun, body, jd).normalized;
			Vector3D along = Vector3D.Cross(radial, Vector3D.up).normalized;
			double a = 2 * Math.PI * (jd - startJD) / LissajousPeriod + phase * Math.PI / 180;
			return along * (alongY * Math.Sin(frequencyY * a))
				+ Vector3D.up * (alongZ * Math.Sin(frequencyZ * a))
				+ radial * (alongX * alongY * Math.Cos(frequencyY * a));
		}

		protected override Vector3D Position(double jd)
		{
			Vector3D point = RelativePosition(sun, body, jd) * coefficient;
			return GetDeviation != null ? point + GetDeviation(jd) : point;
		}

		public override double OrbitPeriod(double jd)
		{
			return body.OrbitPeriod(jd);
		}
	}
}
