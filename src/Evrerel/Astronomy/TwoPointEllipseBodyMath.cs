using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// A conic arc with the parent at its focus through two points (Earth radii), at the first at
	/// its date and the second at its date (the dates may come in either order). The first point
	/// is an apsis; the arc goes round prograde (counter-clockwise seen from the frame's north),
	/// and sweeps equal areas in equal times. orbitFrame turns the arc from the frame of the points
	/// to the parent's ecliptic axes.
	/// </summary>
	public class TwoPointEllipseBodyMath : BaseBodyMath
	{
		readonly double firstJD;
		readonly double secondJD;
		readonly Vector3D axisX;
		readonly Vector3D axisY;
		readonly double angle;
		readonly double semiLatus;
		readonly double eccentricity;
		readonly double r0, r1;
		readonly double totalArea;

		public QuaternionD orbitFrame { get; set; } = QuaternionD.identity;

		public TwoPointEllipseBodyMath(Vector3D first, Vector3D second, double firstJD, double secondJD)
		{
			this.firstJD = firstJD;
			this.secondJD = secondJD;
			r0 = first.magnitude;
			r1 = second.magnitude;
			axisX = first / r0;
			Vector3D toSecond = second / r1;
			Vector3D side = toSecond - Vector3D.Dot(toSecond, axisX) * axisX;
			if (side.magnitude < 1e-9)
			{
				side = Vector3D.Cross(axisX, Vector3D.up);
			}
			axisY = side.normalized;
			angle = Math.Atan2(Vector3D.Dot(toSecond, axisY), Vector3D.Dot(toSecond, axisX));
			// Prograde motion from x to y has x cross y pointing down (Unity's left-handed axes).
			if (Vector3D.Dot(Vector3D.Cross(axisX, axisY), Vector3D.up) > 0)
			{
				axisY = -axisY;
				angle = 2 * Math.PI - angle;
			}
			// r = p / (1 + e cos v), apsis at v = 0 through r0, and r1 at v = angle.
			double denominator = r0 - r1 * Math.Cos(angle);
			eccentricity = Math.Abs(denominator) > 1e-9 ? (r1 - r0) / denominator : 0;
			if (Math.Abs(eccentricity) >= 0.95)
			{
				eccentricity = 0;
			}
			semiLatus = r0 * (1 + eccentricity);
			totalArea = Area(angle);
		}

		double Radius(double v)
		{
			if (eccentricity == 0)
			{
				// No conic with an apsis at the first point fits: the distance changes evenly.
				return r0 + (r1 - r0) * v / angle;
			}
			return semiLatus / (1 + eccentricity * Math.Cos(v));
		}

		// Area swept from the first point to true anomaly v (Simpson's rule on r^2 / 2).
		double Area(double v)
		{
			const int steps = 64;
			double sum = 0;
			for (int i = 0; i <= steps; i++)
			{
				double r = Radius(v * i / steps);
				sum += (i == 0 || i == steps ? 1 : (i % 2 == 1 ? 4 : 2)) * r * r;
			}
			return sum * v / steps / 6;
		}

		double AnomalyAtArea(double area)
		{
			double lo = 0, hi = angle;
			for (int i = 0; i < 50; i++)
			{
				double mid = 0.5 * (lo + hi);
				if (Area(mid) < area) lo = mid; else hi = mid;
			}
			return 0.5 * (lo + hi);
		}

		protected override Vector3D Position(double jd)
		{
			double s = Math.Max(0, Math.Min(1, (jd - firstJD) / (secondJD - firstJD)));
			double v = AnomalyAtArea(s * totalArea);
			return orbitFrame * ((Math.Cos(v) * axisX + Math.Sin(v) * axisY) * Radius(v));
		}

		public override double OrbitPeriod(double jd)
		{
			return Math.Abs(secondJD - firstJD);
		}
	}
}
