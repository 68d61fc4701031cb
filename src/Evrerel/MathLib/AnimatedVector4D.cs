/*
 * Animates a Vector4D by interpolating each of its four components on its own.
 */
namespace Evrerel.MathLib
{
	public class AnimatedVector4D : Animated<Vector4D>
	{
		protected override Vector4D Interpolate(Vector4D from, Vector4D to, float t)
		{
			// Nothing is clamped here, so a curve value outside 0..1 carries components past their
			// ends.
			return new Vector4D(from.x + (to.x - from.x) * t, from.y + (to.y - from.y) * t, from.z + (to.z - from.z) * t, from.w + (to.w - from.w) * t);
		}
	}
}
