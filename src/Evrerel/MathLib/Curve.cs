using System;

namespace Evrerel.MathLib
{
	/// <summary>
	/// Easing curves for the animated values: progress 0..1 in, value fraction 0..1 out.
	/// </summary>
	public static class Curve
	{
		public static readonly Func<float, float> Linear = t => t;

		/// <summary>
		/// Smoothstep: starts and ends with zero speed.
		/// </summary>
		public static readonly Func<float, float> NonLinear = t => t * t * (3 - 2 * t);
	}
}
