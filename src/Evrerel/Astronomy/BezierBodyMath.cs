using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// A cubic Bezier curve relative to parent from one path's state at startJD to another's at
	/// finishJD. The inner control points lie along the end velocities, startWeight and
	/// finishWeight times the distance covered in the span. SetLanding makes the end follow the
	/// second path as it moves during the span (1: fully, for a landing on a turning body).
	/// </summary>
	public class BezierBodyMath : BaseBodyMath
	{
		readonly IBodyMath parent;
		readonly IBodyMath from;
		readonly IBodyMath to;
		readonly double startJD;
		readonly double finishJD;
		readonly double startWeight;
		readonly double finishWeight;
		double landing;
		bool ready;
		Vector3D p0, v0, p1, v1;

		public BezierBodyMath(IBodyMath parent, IBodyMath from, IBodyMath to, double startJD, double finishJD, double startWeight, double finishWeight)
		{
			this.parent = parent;
			this.from = from;
			this.to = to;
			this.startJD = startJD;
			this.finishJD = finishJD;
			this.startWeight = startWeight;
			this.finishWeight = finishWeight;
		}

		public void SetLanding(double landing)
		{
			this.landing = landing;
		}

		protected override Vector3D Position(double jd)
		{
			if (!ready)
			{
				ready = true;
				TwoPointSplineBodyMath.SetFinishXS(parent, from, startJD, out p0, out v0);
				TwoPointSplineBodyMath.SetStartXS(parent, to, finishJD, out p1, out v1);
			}
			double h = finishJD - startJD;
			double s = Math.Max(0, Math.Min(1, (jd - startJD) / h));
			Vector3D end = p1;
			if (landing != 0)
			{
				end += (RelativePosition(parent, to, Math.Min(jd, finishJD)) - p1) * landing;
			}
			Vector3D c1 = p0 + v0 * (h * startWeight);
			Vector3D c2 = end - v1 * (h * finishWeight);
			double u = 1 - s;
			return u * u * u * p0 + 3 * u * u * s * c1 + 3 * u * s * s * c2 + s * s * s * end;
		}

		public override double OrbitPeriod(double jd)
		{
			return finishJD - startJD;
		}
	}
}
