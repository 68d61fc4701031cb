/*
 * Double-precision 3-vector arithmetic for positions and directions: component-wise operators, dot
 * and cross products, lengths, distances, angles, and the distance from a point to a segment. The
 * derived helpers are built on the operators and on Dot, so Distance, SqrDistance and
 * DistanceToSegment all subtract first and then take a magnitude. Converting to Unity's Vector3 is
 * explicit and narrows each component to float. Converting from Vector3 or Vector2 is implicit,
 * and the Vector2 form sets z to 0.
 */
using System;
using UnityEngine;

namespace Evrerel.MathLib
{
	/// <summary>
	/// A double-precision vector. Positions are in Earth radii, in Unity's left-handed frame
	/// (x = ecliptic x, y = ecliptic north, z = ecliptic y).
	/// </summary>
	public struct Vector3D
	{
		public double x;
		public double y;
		public double z;

		public Vector3D(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3D zero { get { return new Vector3D(0, 0, 0); } }
		public static Vector3D up { get { return new Vector3D(0, 1, 0); } }
		public static Vector3D down { get { return new Vector3D(0, -1, 0); } }
		public static Vector3D right { get { return new Vector3D(1, 0, 0); } }
		public static Vector3D left { get { return new Vector3D(-1, 0, 0); } }
		public static Vector3D forward { get { return new Vector3D(0, 0, 1); } }
		public static Vector3D back { get { return new Vector3D(0, 0, -1); } }

		/// <summary>
		/// Skips the square root, so it is cheaper where only the order of lengths matters, such as
		/// comparing distances.
		/// </summary>
		public double sqrMagnitude { get { return x * x + y * y + z * z; } }

		public double magnitude { get { return Math.Sqrt(x * x + y * y + z * z); } }

		/// <summary>
		/// The zero vector stays zero.
		/// </summary>
		public Vector3D normalized
		{
			get
			{
				double m = magnitude;
				// Dividing by a zero magnitude would give NaN components, so the zero vector
				// returns zero instead.
				return m > 0 ? this / m : zero;
			}
		}

		public static double Dot(Vector3D a, Vector3D b)
		{
			return a.x * b.x + a.y * b.y + a.z * b.z;
		}

		public static Vector3D Cross(Vector3D a, Vector3D b)
		{
			// Component form of the cross product; for example, Cross(right, up) gives (0, 0, 1),
			// which is forward.
			return new Vector3D(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		}

		public static double Distance(Vector3D a, Vector3D b)
		{
			return (a - b).magnitude;
		}

		public static double SqrDistance(Vector3D a, Vector3D b)
		{
			return (a - b).sqrMagnitude;
		}

		/// <summary>
		/// The angle between the vectors in radians, 0..π; 0 when either is zero.
		/// </summary>
		public static double Angle(Vector3D from, Vector3D to)
		{
			double m = from.magnitude * to.magnitude;
			if (m == 0)
				return 0;
			// Rounding can push the cosine slightly past ±1, where Math.Acos returns NaN; clamping
			// keeps the result within 0..π.
			return Math.Acos(Math.Max(-1.0, Math.Min(1.0, Dot(from, to) / m)));
		}

		/// <summary>
		/// Distance from point to the segment a-b.
		/// </summary>
		public static double DistanceToSegment(Vector3D point, Vector3D a, Vector3D b)
		{
			Vector3D ab = b - a;
			double len2 = ab.sqrMagnitude;
			// t is the projection of point onto ab as a fraction of the segment's length, clamped
			// to 0..1 so the nearest point stays on the segment. A zero-length segment uses t = 0,
			// which gives the distance to a. For example, with a = (0,0,0), b = (2,0,0) and point
			// = (3,1,0), the dot product is 6 and len2 is 4, so t = 1.5 is clamped to 1 and the
			// result is the distance to b, about 1.414.
			double t = len2 > 0 ? Math.Max(0.0, Math.Min(1.0, Dot(point - a, ab) / len2)) : 0;
			return Distance(point, a + ab * t);
		}

		public static Vector3D operator +(Vector3D a, Vector3D b) { return new Vector3D(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3D operator -(Vector3D a, Vector3D b) { return new Vector3D(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3D operator -(Vector3D a) { return new Vector3D(-a.x, -a.y, -a.z); }
		public static Vector3D operator *(Vector3D a, double d) { return new Vector3D(a.x * d, a.y * d, a.z * d); }
		public static Vector3D operator *(double d, Vector3D a) { return new Vector3D(a.x * d, a.y * d, a.z * d); }
		public static Vector3D operator /(Vector3D a, double d) { return new Vector3D(a.x / d, a.y / d, a.z / d); }
		/// <summary>
		/// Exact component comparison with no tolerance, so two values computed along different
		/// rounding paths can compare unequal.
		/// </summary>
		public static bool operator ==(Vector3D a, Vector3D b) { return a.x == b.x && a.y == b.y && a.z == b.z; }
		public static bool operator !=(Vector3D a, Vector3D b) { return !(a == b); }

		public override string ToString()
		{
			return "(" + x + ", " + y + ", " + z + ")";
		}

		public static explicit operator Vector3(Vector3D v) { return new Vector3((float)v.x, (float)v.y, (float)v.z); }
		public static implicit operator Vector3D(Vector3 v) { return new Vector3D(v.x, v.y, v.z); }
		public static implicit operator Vector3D(Vector2 v) { return new Vector3D(v.x, v.y, 0); }
	}
}
