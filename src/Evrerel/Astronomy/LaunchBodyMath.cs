using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// A launch from a body's surface (relative to that body, in Earth radii). The craft lifts off
	/// from the site (longitude, latitude, distance from the centre) at launchJD and climbs along a
	/// great circle, heading east turned north by offsetAngle degrees (or towards the target set by
	/// SetAxisCorrection), speeding up to low-orbit angular speed. When a next path is given, the
	/// climb blends smoothly into it so that at finishJD the craft is on that path.
	/// </summary>
	public class LaunchBodyMath : BaseBodyMath
	{
		// Angular speed of a low orbit of the Earth (one turn in 90 minutes), radians per day.
		const double LowOrbitRate = 2 * Math.PI / 0.0625;
		// Height reached by the climb, as a fraction of the starting distance from the centre.
		const double ClimbHeight = 0.03;

		readonly IBodyMath planet;
		readonly IBodyMath from;
		readonly IBodyMath next;
		readonly double launchJD;
		readonly double finishJD;
		readonly Vector3D lonLatAlt;
		readonly double offsetAngle;
		readonly Vector3D climbUp;
		readonly Vector3D climbSide;
		IBodyMath axisTarget;

		public LaunchBodyMath(IBodyMath planet, IBodyMath next, double launchJD, double finishJD, Vector3D lonLatAlt, double offsetAngle = 0)
		{
			this.planet = planet;
			this.next = next;
			this.launchJD = launchJD;
			this.finishJD = finishJD;
			this.lonLatAlt = lonLatAlt;
			this.offsetAngle = offsetAngle;
		}

		/// <summary>
		/// A climb from the site straight along up (drifting along side), without a great circle.
		/// </summary>
		public LaunchBodyMath(IBodyMath planet, Vector3D lonLatAlt, Vector3D up, Vector3D side, double launchJD, double finishJD)
			: this(planet, null, launchJD, finishJD, lonLatAlt)
		{
			climbUp = up.normalized;
			climbSide = side;
		}

		/// <summary>
		/// A lift-off from a point given by another path (a surface point of this body) into next.
		/// </summary>
		public LaunchBodyMath(IBodyMath planet, IBodyMath from, IBodyMath next, double launchJD, double finishJD)
			: this(planet, next, launchJD, finishJD, Vector3D.zero)
		{
			this.from = from;
		}

		/// <summary>
		/// Heads the climb towards target (a body seen from the launch body) instead of east.
		/// </summary>
		public void SetAxisCorrection(IBodyMath target)
		{
			axisTarget = target;
		}

		/// <summary>
		/// Rotation from a body's own axes (y = its north pole) to the ecliptic axes in Unity's
		/// frame at jd, as SolarOrbit turns a body.
		/// </summary>
		public static QuaternionD LocalRotation(IBodyMath body, double jd)
		{
			if (!body.HasRotation())
			{
				return QuaternionD.identity;
			}
			return QuaternionD.Rh2Lh2(QuaternionD.Conjugate(body.GetSpin(jd) * body.GetEquatorOrientation(jd)));
		}

		Vector3D Site(double jd)
		{
			if (from != null)
			{
				return from.GetPosition(jd);
			}
			return LocalRotation(planet, jd) * MathEx.LonLatDegToDecart(lonLatAlt.x, lonLatAlt.y) * lonLatAlt.z;
		}

		Vector3D Climb(double jd)
		{
			Vector3D site = Site(launchJD);
			double s = Math.Max(0, (jd - launchJD) / (finishJD - launchJD));
			double r = site.magnitude;
			if (climbUp != Vector3D.zero)
			{
				double rise = 10 * ClimbHeight * r * s * s;
				return site + climbUp * rise + climbSide * (rise * s);
			}

			Vector3D up = site.normalized;
			Vector3D pole = LocalRotation(planet, launchJD) * Vector3D.up;
			Vector3D east = Vector3D.Cross(up, pole).normalized;
			Vector3D north = Vector3D.Cross(east, up).normalized;
			double heading = offsetAngle * Math.PI / 180;
			Vector3D dir = east * Math.Cos(heading) + north * Math.Sin(heading);
			if (axisTarget != null)
			{
				Vector3D toTarget = RelativePosition(planet, axisTarget, finishJD);
				Vector3D horizontal = toTarget - Vector3D.Dot(toTarget, up) * up;
				if (horizontal.magnitude > 0)
				{
					dir = horizontal.normalized;
				}
			}
			// The angular speed grows linearly from zero to that of a low orbit at this height.
			double duration = jd - launchJD;
			double rate = LowOrbitRate / Math.Pow(r * (1 + ClimbHeight), 1.5);
			double angle = 0.5 * rate * duration * duration / Math.Max(duration, finishJD - launchJD);
			double height = r * (1 + ClimbHeight * (1 - (1 - Math.Min(s, 1)) * (1 - Math.Min(s, 1))));
			return (up * Math.Cos(angle) + dir * Math.Sin(angle)) * height;
		}

		protected override Vector3D Position(double jd)
		{
			if (jd <= launchJD)
			{
				return Site(jd);
			}
			Vector3D climb = Climb(jd);
			if (next == null)
			{
				return climb;
			}
			double w = SmoothStep(launchJD, finishJD, jd);
			return climb * (1 - w) + RelativePosition(planet, next, jd) * w;
		}

		public override double OrbitPeriod(double jd)
		{
			return finishJD - launchJD;
		}
	}
}
