using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia
{
	/// <summary>
	/// A Keplerian orbit, closed (eccentricity below 1) or open (1 and above). Distances are in km,
	/// times in days, angles in degrees unless the constructor is told otherwise. The orbital plane
	/// is the frame's x-z plane turned by orbitPlaneRotation (node, inclination, argument of
	/// pericenter); positions come out in the frame's Unity-like axes (y = north).
	/// </summary>
	public class EllipticalOrbit : Orbit
	{
		public double pericenterDistance;
		public double eccentricity { get; private set; }
		// The angles the plane rotation was built from, in degrees (not updated by SetPlaneRotation).
		public double inclination;
		public double ascendingNode;
		public double argOfPericenter;
		public double meanAnomalyAtEpoch;
		public double period;
		public double epoch;
		public QuaternionD orbitPlaneRotation { get; private set; }

		public EllipticalOrbit(double pericenterDistance, double eccentricity, double inclination, double ascendingNode,
		                       double argOfPericenter, double meanAnomalyAtEpoch, double period, double epoch)
			: this(pericenterDistance, eccentricity, inclination, ascendingNode, argOfPericenter, meanAnomalyAtEpoch, period, epoch, false)
		{
		}

		public EllipticalOrbit(double pericenterDistance, double eccentricity, double inclination, double ascendingNode,
		                       double argOfPericenter, double meanAnomalyAtEpoch, double period, double epoch, bool anglesInRadians)
		{
			double toDeg = anglesInRadians ? 180 / Math.PI : 1;
			this.pericenterDistance = pericenterDistance;
			this.eccentricity = eccentricity;
			this.meanAnomalyAtEpoch = meanAnomalyAtEpoch * toDeg;
			this.period = period;
			this.epoch = epoch;
			this.inclination = inclination * toDeg;
			this.ascendingNode = ascendingNode * toDeg;
			this.argOfPericenter = argOfPericenter * toDeg;
			orbitPlaneRotation = PlaneRotation(this.inclination, this.ascendingNode, this.argOfPericenter);
		}

		public EllipticalOrbit(EllipticalOrbit other)
		{
			pericenterDistance = other.pericenterDistance;
			eccentricity = other.eccentricity;
			meanAnomalyAtEpoch = other.meanAnomalyAtEpoch;
			period = other.period;
			epoch = other.epoch;
			inclination = other.inclination;
			ascendingNode = other.ascendingNode;
			argOfPericenter = other.argOfPericenter;
			orbitPlaneRotation = other.orbitPlaneRotation;
		}

		/// <summary>
		/// Rotation of the orbital plane from node, inclination and argument of pericenter, in
		/// degrees: ecliptic-style z-x-z rotations written in Unity's axes, where the ecliptic pole
		/// is y and a right-handed turn about the pole is a negative angle about y.
		/// </summary>
		public static QuaternionD PlaneRotation(double inclination, double ascendingNode, double argOfPericenter)
		{
			const double rad = Math.PI / 180;
			return QuaternionD.AngleAxis(-ascendingNode * rad, Vector3D.up)
				* QuaternionD.AngleAxis(-inclination * rad, Vector3D.right)
				* QuaternionD.AngleAxis(-argOfPericenter * rad, Vector3D.up);
		}

		/// <summary>
		/// The pericenter turned to axis (in the frame's Unity-like axes), then the plane tilted
		/// about it by angle (radians) plus a right angle: the callers' -π/2 keeps it flat, so an
		/// ellipse starting at its pericenter starts at axis.
		/// </summary>
		public static QuaternionD PlaneRotation(Vector3D axis, double angle)
		{
			return QuaternionD.AngleAxis(angle + Math.PI / 2, axis) * QuaternionD.FromToRotation(Vector3D.right, axis);
		}

		public void SetPlaneRotation(Vector3D axis, double angle)
		{
			orbitPlaneRotation = PlaneRotation(axis, angle);
		}

		public override double Period
		{
			get { return period; }
		}

		public double MeanAnomaly(double jd)
		{
			return meanAnomalyAtEpoch + (jd - epoch) * 360 / period;
		}

		public override Vector3D PositionAtTime(double jd)
		{
			return Position(MeanAnomaly(jd) * Math.PI / 180, pericenterDistance, eccentricity, orbitPlaneRotation);
		}

		public override double BoundingRadius(double jd)
		{
			if (eccentricity < 1)
			{
				return pericenterDistance * (1 + eccentricity) / (1 - eccentricity);
			}
			return Math.Max(pericenterDistance, PositionAtTime(jd).magnitude);
		}

		/// <summary>
		/// Position for a mean anomaly in radians. The ellipse lies in the x-z plane with the
		/// pericenter on +x and the motion towards +z (counter-clockwise seen from the north).
		/// </summary>
		public static Vector3D Position(double meanAnomaly, double pericenter, double eccentricity, QuaternionD plane)
		{
			double x, y;
			if (eccentricity < 1)
			{
				double a = pericenter / (1 - eccentricity);
				double E = SolveKepler(meanAnomaly, eccentricity);
				x = a * (Math.Cos(E) - eccentricity);
				y = a * Math.Sqrt(1 - eccentricity * eccentricity) * Math.Sin(E);
			}
			else if (eccentricity > 1)
			{
				double a = pericenter / (eccentricity - 1);
				double H = SolveHyperbolicKepler(meanAnomaly, eccentricity);
				x = a * (eccentricity - Math.Cosh(H));
				y = a * Math.Sqrt(eccentricity * eccentricity - 1) * Math.Sinh(H);
			}
			else
			{
				// Parabola: Barker's equation with the mean anomaly as M = D + D^3/3, D = tan(v/2).
				double w = 1.5 * meanAnomaly;
				double s = Math.Cbrt(w + Math.Sqrt(w * w + 1));
				double D = s - 1 / s;
				x = pericenter * (1 - D * D);
				y = 2 * pericenter * D;
			}
			return plane * new Vector3D(x, 0, y);
		}

		/// <summary>
		/// Eccentric anomaly E of M = E - e sin E, for 0 &lt;= e &lt; 1 (radians). Newton steps from a
		/// start that converges for eccentricities close to 1, kept inside a bracket.
		/// </summary>
		public static double SolveKepler(double meanAnomaly, double eccentricity)
		{
			double twoPi = 2 * Math.PI;
			double turns = Math.Floor((meanAnomaly + Math.PI) / twoPi);
			double M = meanAnomaly - turns * twoPi; // in [-pi, pi)
			double lo = -Math.PI, hi = Math.PI;
			double E = eccentricity < 0.8 ? M : (M < 0 ? -Math.PI : Math.PI) * 0.5 + M * 0.5;
			for (int i = 0; i < 100; i++)
			{
				double f = E - eccentricity * Math.Sin(E) - M;
				if (f > 0) hi = E; else lo = E;
				double step = f / (1 - eccentricity * Math.Cos(E));
				double next = E - step;
				if (next <= lo || next >= hi || double.IsNaN(next))
				{
					next = 0.5 * (lo + hi);
				}
				if (Math.Abs(next - E) < 1e-15)
				{
					E = next;
					break;
				}
				E = next;
			}
			return E + turns * twoPi;
		}

		/// <summary>
		/// Hyperbolic anomaly H of M = e sinh H - H, for e &gt; 1.
		/// </summary>
		public static double SolveHyperbolicKepler(double meanAnomaly, double eccentricity)
		{
			double H = Math.Asinh(meanAnomaly / eccentricity);
			for (int i = 0; i < 100; i++)
			{
				double step = (eccentricity * Math.Sinh(H) - H - meanAnomaly) / (eccentricity * Math.Cosh(H) - 1);
				H -= step;
				if (Math.Abs(step) < 1e-15 * Math.Max(1, Math.Abs(H)))
				{
					break;
				}
			}
			return H;
		}
	}
}
