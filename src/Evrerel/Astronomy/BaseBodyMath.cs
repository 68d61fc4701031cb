using System;
using Evrerel.MathLib;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// Common part of the body maths: the cache the owning SolarOrbit sets, the valid date range
	/// (positions outside it are those at its ends) and the state of other bodies seen from a
	/// parent. Velocities are in Earth radii per day.
	/// </summary>
	public abstract class BaseBodyMath : IBodyMath
	{
		// Step of the finite differences that give velocities (about 0.9 s).
		protected const double VelocityStep = 1e-5;

		public OrbitCache Cache { get; set; }
		public double MinValidDate { get; set; } = double.NegativeInfinity;
		public double MaxValidDate { get; set; } = double.PositiveInfinity;

		public Vector3D GetPosition(double jd)
		{
			return Position(Math.Max(MinValidDate, Math.Min(MaxValidDate, jd)));
		}

		protected abstract Vector3D Position(double jd);

		public abstract double OrbitPeriod(double jd);

		/// <summary>
		/// The largest distance from the parent over one period centred on jd.
		/// </summary>
		public virtual double OrbitSize(double jd)
		{
			double period = OrbitPeriod(jd);
			double size = 0;
			for (int i = 0; i <= 32; i++)
			{
				size = Math.Max(size, GetPosition(jd + period * (i / 32.0 - 0.5)).magnitude);
			}
			return size;
		}

		// The rotation, for a body that has one: its rotation model in its body frame. Without one
		// (HasRotation false) the body keeps the orientation of its frame.
		protected RotationModel rotationModel;
		protected ReferenceFrame bodyFrame;

		public bool HasRotation()
		{
			return rotationModel != null;
		}

		public double RotationPeriod
		{
			get { return rotationModel == null ? double.PositiveInfinity : rotationModel.Period; }
		}

		public QuaternionD GetEquatorOrientation(double jd)
		{
			return rotationModel == null ? QuaternionD.identity : rotationModel.ComputeEquatorOrientation(jd) * bodyFrame.GetOrientation(jd);
		}

		public QuaternionD GetSpin(double jd)
		{
			return rotationModel == null ? QuaternionD.identity : rotationModel.ComputeSpin(jd);
		}

		/// <summary>
		/// Position of math relative to parent, both taken from their orbits' caches (so each may
		/// have another parent).
		/// </summary>
		protected static Vector3D RelativePosition(IBodyMath parent, IBodyMath math, double jd)
		{
			return math.Cache.GetRealPositionFromCache(jd) - parent.Cache.GetRealPositionFromCache(jd);
		}

		/// <summary>
		/// Position and velocity of math relative to parent at jd; the velocity is taken after jd
		/// (forward) or before it.
		/// </summary>
		protected static void State(IBodyMath parent, IBodyMath math, double jd, bool forward, out Vector3D position, out Vector3D velocity)
		{
			position = RelativePosition(parent, math, jd);
			double other = forward ? jd + VelocityStep : jd - VelocityStep;
			velocity = (RelativePosition(parent, math, other) - position) / (other - jd);
		}

		/// <summary>
		/// Cubic Hermite curve from p0 with velocity v0 at t0 to p1 with velocity v1 at t1.
		/// </summary>
		protected static Vector3D Hermite(Vector3D p0, Vector3D v0, Vector3D p1, Vector3D v1, double t0, double t1, double t)
		{
			double h = t1 - t0;
			double s = (t - t0) / h;
			double s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * p0 + (s3 - 2 * s2 + s) * h * v0 + (-2 * s3 + 3 * s2) * p1 + (s3 - s2) * h * v1;
		}

		/// <summary>
		/// 0 before t0, 1 after t1, a smooth (zero slope at both ends) rise between.
		/// </summary>
		protected static double SmoothStep(double t0, double t1, double t)
		{
			double s = Math.Max(0, Math.Min(1, (t - t0) / (t1 - t0)));
			return s * s * (3 - 2 * s);
		}
	}
}
