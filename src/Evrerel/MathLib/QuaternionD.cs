using System;
using UnityEngine;

namespace Evrerel.MathLib
{
	/// <summary>
	/// A double-precision rotation (Hamilton product; q * v rotates v by q, as Unity's Quaternion).
	/// Angles are in radians.
	/// </summary>
	public struct QuaternionD
	{
		public double x;
		public double y;
		public double z;
		public double w;

		public QuaternionD(double x, double y, double z, double w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static QuaternionD identity { get { return new QuaternionD(0, 0, 0, 1); } }

		public QuaternionD normalized
		{
			get
			{
				double m = Math.Sqrt(x * x + y * y + z * z + w * w);
				return m > 0 ? new QuaternionD(x / m, y / m, z / m, w / m) : identity;
			}
		}

		/// <summary>
		/// Rotation by angle radians about axis; a zero axis gives identity.
		/// </summary>
		public static QuaternionD AngleAxis(double angle, Vector3D axis)
		{
			double m = axis.magnitude;
			if (m == 0)
				return identity;
			double s = Math.Sin(angle / 2) / m;
			return new QuaternionD(axis.x * s, axis.y * s, axis.z * s, Math.Cos(angle / 2));
		}

		/// <summary>
		/// The angle (0..π) and the axis of this rotation, taken the short way round. Identity gives
		/// angle 0 about up.
		/// </summary>
		public void GetAxisAngleAbs(out Vector3D axis, out double angle)
		{
			QuaternionD q = w < 0 ? new QuaternionD(-x, -y, -z, -w).normalized : normalized;
			double s = Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z);
			angle = 2 * Math.Atan2(s, q.w);
			axis = s > 0 ? new Vector3D(q.x / s, q.y / s, q.z / s) : Vector3D.up;
		}

		public static QuaternionD Conjugate(QuaternionD q)
		{
			return new QuaternionD(-q.x, -q.y, -q.z, q.w);
		}

		public static QuaternionD Inverse(QuaternionD q)
		{
			double n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			return n > 0 ? new QuaternionD(-q.x / n, -q.y / n, -q.z / n, q.w / n) : identity;
		}

		/// <summary>
		/// The rotation angle in radians (0..π) that takes a to b.
		/// </summary>
		public static double Angle(QuaternionD a, QuaternionD b)
		{
			double dot = Math.Abs(Dot(a.normalized, b.normalized));
			return 2 * Math.Acos(Math.Min(1.0, dot));
		}

		/// <summary>
		/// Spherical interpolation the short way round; t is clamped to 0..1.
		/// </summary>
		public static QuaternionD Slerp(QuaternionD a, QuaternionD b, double t)
		{
			t = Math.Max(0.0, Math.Min(1.0, t));
			a = a.normalized;
			b = b.normalized;
			double dot = Dot(a, b);
			if (dot < 0)
			{
				b = new QuaternionD(-b.x, -b.y, -b.z, -b.w);
				dot = -dot;
			}
			double ka, kb;
			if (dot > 0.9999995)
			{
				ka = 1 - t;
				kb = t;
			}
			else
			{
				double theta = Math.Acos(dot);
				double sin = Math.Sin(theta);
				ka = Math.Sin((1 - t) * theta) / sin;
				kb = Math.Sin(t * theta) / sin;
			}
			return new QuaternionD(a.x * ka + b.x * kb, a.y * ka + b.y * kb, a.z * ka + b.z * kb, a.w * ka + b.w * kb).normalized;
		}

		/// <summary>
		/// The shortest rotation that turns direction from into direction to.
		/// </summary>
		public static QuaternionD FromToRotation(Vector3D from, Vector3D to)
		{
			Vector3D f = from.normalized;
			Vector3D t = to.normalized;
			double dot = Vector3D.Dot(f, t);
			if (dot < -0.999999)
			{
				// Opposite directions: half a turn about any axis normal to from.
				Vector3D axis = Vector3D.Cross(Vector3D.right, f);
				if (axis.sqrMagnitude < 1e-12)
					axis = Vector3D.Cross(Vector3D.up, f);
				return AngleAxis(Math.PI, axis);
			}
			Vector3D c = Vector3D.Cross(f, t);
			return new QuaternionD(c.x, c.y, c.z, 1 + dot).normalized;
		}

		/// <summary>
		/// The rotation that turns z to forward and y as near as possible to up (Unity's
		/// LookRotation). When up is along forward, the world's up (or forward) takes its place.
		/// </summary>
		public static QuaternionD LookRotation(Vector3D forward, Vector3D up)
		{
			Vector3D f = forward.normalized;
			if (f == Vector3D.zero)
				return identity;
			Vector3D r = Vector3D.Cross(up, f);
			if (r.sqrMagnitude < 1e-24)
				r = Vector3D.Cross(Math.Abs(f.y) < 0.999 ? Vector3D.up : Vector3D.forward, f);
			r = r.normalized;
			Vector3D u = Vector3D.Cross(f, r);

			// Columns of the rotation matrix are r, u, f.
			double trace = r.x + u.y + f.z;
			QuaternionD q;
			if (trace > 0)
			{
				double s = Math.Sqrt(trace + 1) * 2;
				q = new QuaternionD((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25 * s);
			}
			else if (r.x > u.y && r.x > f.z)
			{
				double s = Math.Sqrt(1 + r.x - u.y - f.z) * 2;
				q = new QuaternionD(0.25 * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
			}
			else if (u.y > f.z)
			{
				double s = Math.Sqrt(1 + u.y - r.x - f.z) * 2;
				q = new QuaternionD((u.x + r.y) / s, 0.25 * s, (f.y + u.z) / s, (f.x - r.z) / s);
			}
			else
			{
				double s = Math.Sqrt(1 + f.z - r.x - u.y) * 2;
				q = new QuaternionD((f.x + r.z) / s, (f.y + u.z) / s, 0.25 * s, (r.y - u.x) / s);
			}
			return q.normalized;
		}

		/// <summary>
		/// Converts a rotation of Celestia's right-handed frame (x = ecliptic x, y = ecliptic north,
		/// z = minus ecliptic y) into Unity's left-handed frame (x = ecliptic x, y = ecliptic north,
		/// z = ecliptic y). The frames differ by the mirror z -> -z, under which a rotation keeps its
		/// angle and its axis (x, y, -z) but turns the other way: (x, y, z, w) -> (-x, -y, z, w).
		/// </summary>
		public static QuaternionD Rh2Lh2(QuaternionD q)
		{
			return new QuaternionD(-q.x, -q.y, q.z, q.w);
		}

		static double Dot(QuaternionD a, QuaternionD b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		}

		public static QuaternionD operator *(QuaternionD a, QuaternionD b)
		{
			return new QuaternionD(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3D operator *(QuaternionD q, Vector3D v)
		{
			// v + 2w(u x v) + 2u x (u x v), u = (x, y, z)
			double tx = 2 * (q.y * v.z - q.z * v.y);
			double ty = 2 * (q.z * v.x - q.x * v.z);
			double tz = 2 * (q.x * v.y - q.y * v.x);
			return new Vector3D(
				v.x + q.w * tx + (q.y * tz - q.z * ty),
				v.y + q.w * ty + (q.z * tx - q.x * tz),
				v.z + q.w * tz + (q.x * ty - q.y * tx));
		}

		public static implicit operator Quaternion(QuaternionD q) { return new Quaternion((float)q.x, (float)q.y, (float)q.z, (float)q.w); }
		public static implicit operator QuaternionD(Quaternion q) { return new QuaternionD(q.x, q.y, q.z, q.w); }
	}
}
