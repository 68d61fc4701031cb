using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// A Hermite curve between two states (position in Earth radii and velocity in Earth radii per
	/// day, relative to parent) at startJD and finishJD. A state may be taken from a path, which
	/// may have another parent. Outside the two dates the ends' states go on in straight lines.
	/// GetAltitude, when set, gives the distance from the parent at each date.
	/// </summary>
	public class TwoPointSplineBodyMath : BaseBodyMath
	{
		readonly IBodyMath parent;
		readonly IBodyMath from;
		readonly IBodyMath to;
		readonly double startJD;
		readonly double finishJD;
		bool ready;
		Vector3D p0, v0, p1, v1;

		public Func<double, double> GetAltitude { get; set; }

		public TwoPointSplineBodyMath(IBodyMath parent, IBodyMath from, IBodyMath to, double startJD, double finishJD)
		{
			this.parent = parent;
			this.from = from;
			this.to = to;
			this.startJD = startJD;
			this.finishJD = finishJD;
		}

		public TwoPointSplineBodyMath(IBodyMath parent, IBodyMath from, Vector3D finishPosition, Vector3D finishVelocity, double startJD, double finishJD)
			: this(parent, from, null, startJD, finishJD)
		{
			p1 = finishPosition;
			v1 = finishVelocity;
		}

		public TwoPointSplineBodyMath(IBodyMath parent, Vector3D startPosition, Vector3D startVelocity, Vector3D finishPosition, Vector3D finishVelocity,
		                              double startJD, double finishJD)
			: this(parent, null, null, startJD, finishJD)
		{
			p0 = startPosition;
			v0 = startVelocity;
			p1 = finishPosition;
			v1 = finishVelocity;
		}

		/// <summary>
		/// Position and velocity (the step after jd) of math relative to parent.
		/// </summary>
		public static void SetStartXS(IBodyMath parent, IBodyMath math, double jd, out Vector3D position, out Vector3D velocity)
		{
			State(parent, math, jd, true, out position, out velocity);
		}

		/// <summary>
		/// Position and velocity (the step before jd) of math relative to parent.
		/// </summary>
		public static void SetFinishXS(IBodyMath parent, IBodyMath math, double jd, out Vector3D position, out Vector3D velocity)
		{
			State(parent, math, jd, false, out position, out velocity);
		}

		protected override Vector3D Position(double jd)
		{
			if (!ready)
			{
				ready = true;
				if (from != null)
				{
					SetFinishXS(parent, from, startJD, out p0, out v0);
				}
				if (to != null)
				{
					SetStartXS(parent, to, finishJD, out p1, out v1);
				}
			}
			Vector3D p;
			if (jd <= startJD)
			{
				p = p0 + v0 * (jd - startJD);
			}
			else if (jd >= finishJD)
			{
				p = p1 + v1 * (jd - finishJD);
			}
			else
			{
				p = Hermite(p0, v0, p1, v1, startJD, finishJD, jd);
			}
			if (GetAltitude != null)
			{
				p = p.normalized * GetAltitude(jd);
			}
			return p;
		}

		public override double OrbitPeriod(double jd)
		{
			return Math.Abs(finishJD - startJD);
		}
	}
}
