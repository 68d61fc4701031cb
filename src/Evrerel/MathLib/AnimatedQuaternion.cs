/*
 * Animates a Unity rotation by the double-precision slerp, taken the short way round with t
 * clamped to 0..1.
 */
using UnityEngine;

namespace Evrerel.MathLib
{
	public class AnimatedQuaternion : Animated<Quaternion>
	{
		protected override Quaternion Interpolate(Quaternion from, Quaternion to, float t)
		{
			return QuaternionD.Slerp(from, to, t);
		}
	}
}
