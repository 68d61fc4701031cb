using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// A point fixed on a rotating body: latitude and longitude in degrees, distance from the
	/// body's centre in Earth radii.
	/// </summary>
	public class StationaryBodyMath : BaseBodyMath
	{
		readonly IBodyMath planet;
		readonly double radius;

		public double latitude { get; private set; }
		public double longitude { get; private set; }

		public StationaryBodyMath(IBodyMath planet, double latitude, double longitude, double radius)
		{
			this.planet = planet;
			this.latitude = latitude;
			this.longitude = longitude;
			this.radius = radius;
		}

		protected override Vector3D Position(double jd)
		{
			return LaunchBodyMath.LocalRotation(planet, jd) * MathEx.LonLatDegToDecart(longitude, latitude) * radius;
		}

		// The point goes round once per turn of its body.
		public override double OrbitPeriod(double jd)
		{
			return Math.Abs(planet.RotationPeriod);
		}

		public override double OrbitSize(double jd)
		{
			return radius;
		}
	}
}
