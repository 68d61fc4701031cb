using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	/// <summary>
	/// The segment of a trajectory in effect at a date.
	/// </summary>
	public class TrajectoryOrbit
	{
		public IBodyMath bodyMath { get; private set; }

		public TrajectoryOrbit(IBodyMath bodyMath)
		{
			this.bodyMath = bodyMath;
		}
	}
}
