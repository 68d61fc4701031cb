using Evrerel.MathLib;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// A body on a fixed orbit, with an optional rotation model. The orbit is given in orbitFrame
	/// (km), the rotation model in bodyFrame, as in Celestia. A body frame given as another body
	/// means that body's mean equator.
	/// </summary>
	public class BodyMath : BaseBodyMath
	{
		readonly Orbit orbit;
		readonly ReferenceFrame orbitFrame;

		public static ReferenceFrame EclipticFrame { get; } = new J2000EclipticFrame();
		public static ReferenceFrame EquatorFrame { get; } = new J2000EquatorFrame();

		public BodyMath(Orbit orbit, RotationModel rotationModel, IBodyMath frameBody)
			: this(orbit, rotationModel, new BodyMeanEquatorFrame(frameBody), new BodyMeanEquatorFrame(frameBody))
		{
		}

		public BodyMath(Orbit orbit, RotationModel rotationModel, ReferenceFrame bodyFrame, IBodyMath orbitFrameBody)
			: this(orbit, rotationModel, bodyFrame, new BodyMeanEquatorFrame(orbitFrameBody))
		{
		}

		public BodyMath(Orbit orbit, RotationModel rotationModel, ReferenceFrame bodyFrame, ReferenceFrame orbitFrame)
		{
			this.orbit = orbit;
			this.rotationModel = rotationModel;
			this.bodyFrame = bodyFrame;
			this.orbitFrame = orbitFrame;
		}

		/// <summary>
		/// Turns a vector from a frame's axes to the ecliptic J2000 axes in Unity's frame, the way
		/// SolarOrbit turns a body's own axes.
		/// </summary>
		public static QuaternionD FrameToEcliptic(ReferenceFrame frame, double jd)
		{
			return QuaternionD.Rh2Lh2(QuaternionD.Conjugate(frame.GetOrientation(jd)));
		}

		// The Sun has no orbit and stays at the origin.
		protected override Vector3D Position(double jd)
		{
			if (orbit == null)
			{
				return Vector3D.zero;
			}
			return FrameToEcliptic(orbitFrame, jd) * orbit.PositionAtTime(jd) / 6371.0;
		}

		public override double OrbitPeriod(double jd)
		{
			return orbit == null ? 0 : orbit.Period;
		}

		public override double OrbitSize(double jd)
		{
			return orbit == null ? 0 : orbit.BoundingRadius(jd) / 6371.0;
		}
	}
}
