using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// A transfer between two states relative to parent (Earth radii, Earth radii per day), such as
	/// a flight from the Earth to the Moon: a Hermite curve whose end tangents are the states'
	/// velocities scaled. fastFinish scales the arrival tangent (below 1 the craft swings in less
	/// along the target's motion); the divisors shorten the tangents of a fast start or finish so
	/// the curve does not overshoot. Outside the two dates the ends go on in straight lines.
	/// </summary>
	public class ApolloTwoPointBodyMath : BaseBodyMath
	{
		readonly IBodyMath parent;
		readonly IBodyMath from;
		readonly IBodyMath to;
		readonly double startJD;
		readonly double finishJD;
		readonly double startScale = 1;
		readonly double finishScale = 1;
		bool ready;
		Vector3D p0, v0, p1, v1;

		public ApolloTwoPointBodyMath(IBodyMath parent, IBodyMath from, IBodyMath to, double startJD, double finishJD, double fastFinish = 1)
		{
			this.parent = parent;
			this.from = from;
			this.to = to;
			this.startJD = startJD;
			this.finishJD = finishJD;
			finishScale = fastFinish;
		}

		public ApolloTwoPointBodyMath(IBodyMath parent, IBodyMath from, Vector3D finishPosition, Vector3D finishVelocity, double startJD, double finishJD, double fastFinish = 1)
			: this(parent, from, null, startJD, finishJD, fastFinish)
		{
			p1 = finishPosition;
			v1 = finishVelocity;
		}

		public ApolloTwoPointBodyMath(IBodyMath parent, Vector3D startPosition, Vector3D startVelocity, IBodyMath to, double startJD, double finishJD, double fastFinish)
			: this(parent, null, to, startJD, finishJD, fastFinish)
		{
			p0 = startPosition;
			v0 = startVelocity;
		}

		public ApolloTwoPointBodyMath(IBodyMath parent, Vector3D startPosition, Vector3D startVelocity, IBodyMath to, double startJD, double finishJD,
		                              int startDivisor, int finishDivisor)
			: this(parent, startPosition, startVelocity, to, startJD, finishJD, 1.0 / finishDivisor)
		{
			startScale = 1.0 / startDivisor;
		}

		protected override Vector3D Position(double jd)
		{
			if (!ready)
			{
				ready = true;
				if (from != null)
				{
					TwoPointSplineBodyMath.SetFinishXS(parent, from, startJD, out p0, out v0);
				}
				if (to != null)
				{
					TwoPointSplineBodyMath.SetStartXS(parent, to, finishJD, out p1, out v1);
				}
			}
			if (jd <= startJD)
			{
				return p0 + v0 * (jd - startJD);
			}
			if (jd >= finishJD)
			{
				return p1 + v1 * (jd - finishJD);
			}
			return Hermite(p0, v0 * startScale, p1, v1 * finishScale, startJD, finishJD, jd);
		}

		public override double OrbitPeriod(double jd)
		{
			return Math.Abs(finishJD - startJD);
		}
	}
}
