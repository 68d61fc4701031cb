using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// A descent onto a rotating body (positions relative to it, Earth radii). Between startJD and
	/// finishJD a Hermite curve joins the starting state to the landing point, which it reaches
	/// moving with the surface; later the craft stays on that point. The start is the state of a
	/// path at startJD, or a point above the landing site on the given approach direction (the
	/// direction of motion; an entry from 2% of the body's radius above the ground).
	/// </summary>
	public class LandingBodyMath : BaseBodyMath
	{
		const double EntryHeight = 0.02;

		readonly IBodyMath planet;
		readonly IBodyMath from;
		readonly IBodyMath to;
		readonly Vector3D lonLatAlt;
		readonly Vector3D approach;
		readonly double startJD;
		readonly double finishJD;
		bool ready;
		Vector3D p0, v0, p1, v1;

		public LandingBodyMath(IBodyMath planet, IBodyMath from, IBodyMath to, double startJD, double finishJD)
		{
			this.planet = planet;
			this.from = from;
			this.to = to;
			this.startJD = startJD;
			this.finishJD = finishJD;
		}

		public LandingBodyMath(IBodyMath planet, IBodyMath from, Vector3D lonLatAlt, double startJD, double finishJD)
			: this(planet, from, (IBodyMath)null, startJD, finishJD)
		{
			this.lonLatAlt = lonLatAlt;
		}

		public LandingBodyMath(IBodyMath planet, Vector3D lonLatAlt, Vector3D approach, double startJD, double finishJD)
			: this(planet, null, (IBodyMath)null, startJD, finishJD)
		{
			this.lonLatAlt = lonLatAlt;
			this.approach = approach.normalized;
		}

		Vector3D Target(double jd)
		{
			if (to != null)
			{
				return RelativePosition(planet, to, jd);
			}
			return LaunchBodyMath.LocalRotation(planet, jd) * MathEx.LonLatDegToDecart(lonLatAlt.x, lonLatAlt.y) * lonLatAlt.z;
		}

		void Prepare()
		{
			ready = true;
			p1 = Target(finishJD);
			v1 = (p1 - Target(finishJD - VelocityStep)) / VelocityStep;
			if (from != null)
			{
				State(planet, from, startJD, false, out p0, out v0);
				return;
			}
			double entry = EntryHeight * p1.magnitude;
			p0 = p1 - approach * entry;
			v0 = approach * (2 * entry / (finishJD - startJD));
		}

		protected override Vector3D Position(double jd)
		{
			if (jd >= finishJD)
			{
				return Target(jd);
			}
			if (!ready)
			{
				Prepare();
			}
			if (jd <= startJD)
			{
				return from != null ? RelativePosition(planet, from, jd) : p0 + v0 * (jd - startJD);
			}
			return Hermite(p0, v0, p1, v1, startJD, finishJD, jd);
		}

		public override double OrbitPeriod(double jd)
		{
			return finishJD - startJD;
		}
	}
}
