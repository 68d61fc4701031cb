using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// An arc around the parent between two states (Earth radii, Earth radii per day): the angle
	/// about the parent and the distance from it follow Hermite curves, so the craft swings round
	/// the parent instead of cutting across. It turns the way the start velocity points, in the
	/// plane of the two positions.
	/// </summary>
	public class TwoPointCircleBodyMath : BaseBodyMath
	{
		readonly double startJD;
		readonly double finishJD;
		readonly Vector3D axisX;
		readonly Vector3D axisY;
		readonly double r0, r1, dr0, dr1;
		readonly double angle, rate0, rate1;
		readonly Vector3D p0, v0, p1, v1;

		public TwoPointCircleBodyMath(Vector3D startPosition, Vector3D finishPosition, Vector3D startVelocity, Vector3D finishVelocity,
		                              double startJD, double finishJD)
		{
			this.startJD = startJD;
			this.finishJD = finishJD;
			p0 = startPosition;
			p1 = finishPosition;
			v0 = startVelocity;
			v1 = finishVelocity;

			r0 = startPosition.magnitude;
			r1 = finishPosition.magnitude;
			axisX = startPosition / r0;
			Vector3D toFinish = finishPosition / r1;
			Vector3D side = toFinish - Vector3D.Dot(toFinish, axisX) * axisX;
			if (side.magnitude < 1e-9)
			{
				side = startVelocity - Vector3D.Dot(startVelocity, axisX) * axisX;
			}
			axisY = side.normalized;
			angle = Math.Atan2(Vector3D.Dot(toFinish, axisY), Vector3D.Dot(toFinish, axisX));
			if (Vector3D.Dot(startVelocity, axisY) < 0)
			{
				// The start velocity points away from the finish: go round the long way.
				axisY = -axisY;
				angle = 2 * Math.PI - angle;
			}
			Vector3D finishY = -Math.Sin(angle) * axisX + Math.Cos(angle) * axisY;
			dr0 = Vector3D.Dot(startVelocity, axisX);
			dr1 = Vector3D.Dot(finishVelocity, toFinish);
			rate0 = Vector3D.Dot(startVelocity, axisY) / r0;
			rate1 = Vector3D.Dot(finishVelocity, finishY) / r1;
		}

		static double Hermite1(double a0, double d0, double a1, double d1, double h, double s)
		{
			double s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * a0 + (s3 - 2 * s2 + s) * h * d0 + (-2 * s3 + 3 * s2) * a1 + (s3 - s2) * h * d1;
		}

		protected override Vector3D Position(double jd)
		{
			if (jd <= startJD)
			{
				return p0 + v0 * (jd - startJD);
			}
			if (jd >= finishJD)
			{
				return p1 + v1 * (jd - finishJD);
			}
			double h = finishJD - startJD;
			double s = (jd - startJD) / h;
			double a = Hermite1(0, rate0, angle, rate1, h, s);
			double r = Hermite1(r0, dr0, r1, dr1, h, s);
			return (Math.Cos(a) * axisX + Math.Sin(a) * axisY) * r;
		}

		public override double OrbitPeriod(double jd)
		{
			return finishJD - startJD;
		}
	}
}
