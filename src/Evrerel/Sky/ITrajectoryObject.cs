using Evrerel.MathLib;

namespace Evrerel.Sky
{
	/// <summary>
	/// Something whose path a trajectory line draws: positions relative to a focus (the body it
	/// moves around), the focus itself in scene coordinates, and the path's period and size.
	/// "scaled" asks for the orrery-scaled values.
	/// </summary>
	public interface ITrajectoryObject
	{
		Vector3D TrajectoryPosition(double jd, bool scaled);

		Vector3D TrajectoryFocus(double jd, IViewer viewer, bool scaled);

		double TrajectoryPeriod(double jd);

		double TrajectorySize(double jd, bool scaled);

		double TrajectoryObjectSize(bool scaled);

		/// <summary>
		/// Days added to the current date when the path is drawn.
		/// </summary>
		double TrajectoryTimeShift { get; }
	}
}
