using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia
{
	/// <summary>
	/// A body's rotation, after Celestia. The quaternions are in Celestia's right-handed frame
	/// (x = ecliptic x, y = ecliptic north, z = minus ecliptic y; the y axis of a body is its
	/// north pole) and turn vectors from the outer frame into the inner one: the equator
	/// orientation from the reference frame into the body's equator frame, the spin from the
	/// equator frame into the body-fixed frame (x = prime meridian). So spin * equator takes
	/// reference-frame vectors to body-fixed ones, and QuaternionD.Rh2Lh2(QuaternionD.Conjugate(
	/// spin * equator)) is the body's rotation in Unity's frame.
	/// </summary>
	public abstract class RotationModel
	{
		/// <summary>
		/// Days per turn (negative for a retrograde spin).
		/// </summary>
		public abstract double Period { get; }

		public abstract QuaternionD ComputeEquatorOrientation(double jd);

		public abstract QuaternionD ComputeSpin(double jd);
	}
}
