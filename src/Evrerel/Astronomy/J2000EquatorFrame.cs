using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// The Earth's mean equator and equinox of J2000: the ecliptic axes turned about the equinox
	/// (x) by the obliquity, so y is the celestial north pole (at ecliptic longitude 90 degrees).
	/// </summary>
	public class J2000EquatorFrame : ReferenceFrame
	{
		// IAU 1976 obliquity of the ecliptic at J2000, 23°26'21.448".
		const double Obliquity = 23.4392911 * MathEx.Deg2Rad;

		static readonly QuaternionD orientation = QuaternionD.AngleAxis(Obliquity, Vector3D.right);

		public override QuaternionD GetOrientation(double jd)
		{
			return orientation;
		}
	}
}
