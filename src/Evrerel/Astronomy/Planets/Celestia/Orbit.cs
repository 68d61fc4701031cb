using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia
{
	/// <summary>
	/// A body's path around its parent, after Celestia's orbits. Positions are in km, in the axes
	/// of the orbit's reference frame, laid out like Unity's (x, up = frame north, z).
	/// </summary>
	public abstract class Orbit
	{
		public abstract Vector3D PositionAtTime(double jd);

		/// <summary>
		/// Days for one revolution.
		/// </summary>
		public abstract double Period { get; }

		/// <summary>
		/// The largest distance from the parent in km (for an open orbit, the distance at jd).
		/// </summary>
		public abstract double BoundingRadius(double jd);
	}
}
