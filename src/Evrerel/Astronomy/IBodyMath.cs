using Evrerel.MathLib;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// The motion and rotation of one body. Positions are relative to the parent body, in Earth
	/// radii, ecliptic J2000 in Unity's left-handed frame (x = ecliptic x, y = ecliptic north,
	/// z = ecliptic y). Dates are Julian dates.
	/// </summary>
	public interface IBodyMath
	{
		Vector3D GetPosition(double jd);

		/// <summary>
		/// The orbit's period in days at jd (the span of the data for a path that does not repeat).
		/// </summary>
		double OrbitPeriod(double jd);

		/// <summary>
		/// The largest distance from the parent in Earth radii over the period at jd.
		/// </summary>
		double OrbitSize(double jd);

		OrbitCache Cache { get; set; }

		double MinValidDate { get; }
		double MaxValidDate { get; }

		bool HasRotation();
		double RotationPeriod { get; }
		QuaternionD GetEquatorOrientation(double jd);
		QuaternionD GetSpin(double jd);
	}
}
