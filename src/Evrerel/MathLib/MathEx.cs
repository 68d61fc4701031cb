// Files that call MathEx without importing Evrerel.MathLib (StarGameObject) reach it by this name.
global using MathEx = Evrerel.MathLib.MathEx;

using System;
using UnityEngine;

namespace Evrerel.MathLib
{
	public static class MathEx
	{
		public const double pi = Math.PI;
		public const double pihalf = Math.PI / 2;
		public const double Deg2Rad = Math.PI / 180;
		/// <summary>
		/// Radians per degree.
		/// </summary>
		public const double dpi = Math.PI / 180;

		public static double clamp(this double value, double min, double max)
		{
			return value < min ? min : value > max ? max : value;
		}

		public static double clamp01(double value)
		{
			return clamp(value, 0, 1);
		}

		public static bool Zero(this float value)
		{
			return Math.Abs(value) < 1e-6f;
		}

		/// <summary>
		/// Moves value toward target by at most step; true once value equals target.
		/// </summary>
		public static bool go_to(ref float value, float target, float step)
		{
			if (Math.Abs(target - value) <= step)
				value = target;
			else
				value += Math.Sign(target - value) * step;
			return value == target;
		}

		/// <summary>
		/// Maps value from [fromMin, fromMax] to [toMin, toMax], clamped to the ends.
		/// </summary>
		public static float RemapToRange(double value, double fromMin, double fromMax, double toMin, double toMax)
		{
			double t = clamp01((value - fromMin) / (fromMax - fromMin));
			return (float)(toMin + (toMax - toMin) * t);
		}

		/// <summary>
		/// The remainder of value / divisor in [0, divisor).
		/// </summary>
		public static double Remainder(double value, double divisor)
		{
			return value - divisor * Math.Floor(value / divisor);
		}

		public static float CircleRemainder(float value, float divisor)
		{
			return (float)Remainder(value, divisor);
		}

		/// <summary>
		/// Unit vector of a body-fixed direction: y is the north pole, x longitude 0, and east
		/// longitude turns from x toward z.
		/// </summary>
		public static Vector3D LonLatDegToDecart(double lon, double lat)
		{
			double lo = lon * Deg2Rad, la = lat * Deg2Rad;
			return new Vector3D(Math.Cos(la) * Math.Cos(lo), Math.Sin(la), Math.Cos(la) * Math.Sin(lo));
		}

		public static void DecartToLonLatDeg(Vector3D v, out double lon, out double lat)
		{
			lon = Math.Atan2(v.z, v.x) / Deg2Rad;
			lat = Math.Atan2(v.y, Math.Sqrt(v.x * v.x + v.z * v.z)) / Deg2Rad;
		}

		/// <summary>
		/// DecartToLonLatDeg for a float vector: (longitude, latitude) in degrees.
		/// </summary>
		public static Vector2 OldDecartToLonLatDeg(Vector3 v)
		{
			double lon, lat;
			DecartToLonLatDeg(v, out lon, out lat);
			return new Vector2((float)lon, (float)lat);
		}

		/// <summary>
		/// A point given in pixels from the screen centre, as a direction in the world seen by a
		/// camera with this rotation and tan of half the vertical field of view; the camera-space
		/// z of the result is 1.
		/// </summary>
		public static Vector3D ScreenCenteredToWorldPoint(Vector3D screen, QuaternionD rotation, double tan)
		{
			double k = tan / (Screen.height / 2.0);
			return rotation * new Vector3D(screen.x * k, screen.y * k, 1);
		}

		/// <summary>
		/// As ScreenCenteredToWorldPoint for a point in pixels from the bottom-left corner.
		/// </summary>
		public static Vector3D ScreenToWorldPoint(Vector3D screen, QuaternionD rotation, double tan)
		{
			return ScreenCenteredToWorldPoint(new Vector3D(screen.x - Screen.width / 2.0, screen.y - Screen.height / 2.0, 0), rotation, tan);
		}

		/// <summary>
		/// The inverse of ScreenCenteredToWorldPoint: pixels from the screen centre, with the
		/// camera-space depth as z. A point at or behind the camera gives Vector3D.back.
		/// </summary>
		public static Vector3D WorldToScreenCenteredPoint(Vector3D world, QuaternionD rotation, double tan)
		{
			Vector3D p = QuaternionD.Inverse(rotation) * world;
			if (p.z <= 0)
				return Vector3D.back;
			double k = Screen.height / 2.0 / tan / p.z;
			return new Vector3D(p.x * k, p.y * k, p.z);
		}

		public static Vector3D TransformPoint(Vector3D local, Vector3D position, QuaternionD rotation, Vector3D scale)
		{
			return position + rotation * new Vector3D(local.x * scale.x, local.y * scale.y, local.z * scale.z);
		}

		public static Vector3D InverseTransformPoint(Vector3D world, Vector3D position, QuaternionD rotation, Vector3D scale)
		{
			Vector3D p = QuaternionD.Inverse(rotation) * (world - position);
			return new Vector3D(p.x / scale.x, p.y / scale.y, p.z / scale.z);
		}
	}
}
