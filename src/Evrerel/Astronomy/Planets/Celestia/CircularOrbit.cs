using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia
{
	/// <summary>
	/// A circle of the given radius (km) in the frame's x-z plane, starting on +x at epoch.
	/// </summary>
	public class CircularOrbit : Orbit
	{
		readonly double radius;
		readonly double period;
		readonly double epoch;

		public CircularOrbit(double radius, double period, double epoch)
		{
			this.radius = radius;
			this.period = period;
			this.epoch = epoch;
		}

		public override Vector3D PositionAtTime(double jd)
		{
			double angle = 2 * Math.PI * (jd - epoch) / period;
			return new Vector3D(radius * Math.Cos(angle), 0, radius * Math.Sin(angle));
		}

		public override double Period
		{
			get { return period; }
		}

		public override double BoundingRadius(double jd)
		{
			return radius;
		}
	}
}
