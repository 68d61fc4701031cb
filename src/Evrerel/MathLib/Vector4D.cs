/*
 * An immutable four-component double value whose fields are set only by the constructor.
 */
namespace Evrerel.MathLib
{
	public class Vector4D
	{
		public readonly double x;
		public readonly double y;
		public readonly double z;
		public readonly double w;

		public Vector4D(double x, double y, double z, double w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}
	}
}
