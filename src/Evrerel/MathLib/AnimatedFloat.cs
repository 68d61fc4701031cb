/*
 * Animates a float by straight interpolation: from 2 to 6 at t 0.5 gives 4.
 */
namespace Evrerel.MathLib
{
	public class AnimatedFloat : Animated<float>
	{
		protected override float Interpolate(float from, float to, float t)
		{
			return from + (to - from) * t;
		}
	}
}
