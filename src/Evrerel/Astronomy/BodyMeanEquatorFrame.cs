using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// The equator of a body (its rotation without the spin), as the body's math gives it.
	/// </summary>
	public class BodyMeanEquatorFrame : ReferenceFrame
	{
		readonly IBodyMath body;

		public BodyMeanEquatorFrame(IBodyMath body)
		{
			this.body = body;
		}

		public override QuaternionD GetOrientation(double jd)
		{
			return body.GetEquatorOrientation(jd);
		}
	}
}
