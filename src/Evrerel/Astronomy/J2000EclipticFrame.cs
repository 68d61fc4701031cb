using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// The ecliptic and equinox of J2000: the program's world axes.
	/// </summary>
	public class J2000EclipticFrame : ReferenceFrame
	{
		public override QuaternionD GetOrientation(double jd)
		{
			return QuaternionD.identity;
		}
	}
}
