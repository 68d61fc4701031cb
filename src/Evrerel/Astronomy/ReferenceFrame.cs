using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// A set of axes, after Celestia. GetOrientation is in the convention of the rotation models
	/// (see RotationModel): the right-handed rotation that turns ecliptic J2000 vectors into this
	/// frame's axes; QuaternionD.Rh2Lh2(QuaternionD.Conjugate(GetOrientation(jd))) turns this
	/// frame's vectors back to the ecliptic in Unity's frame.
	/// </summary>
	public abstract class ReferenceFrame
	{
		public abstract QuaternionD GetOrientation(double jd);
	}
}
