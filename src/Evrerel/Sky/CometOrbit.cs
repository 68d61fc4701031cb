using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Sky
{
	/// <summary>
	/// A comet's orbit from the catalogue's pericenter elements: pericenter distance in AU, angles
	/// in degrees, time of pericenter as a Julian date and mean motion in degrees per day. Closed
	/// and open orbits alike.
	/// </summary>
	public class CometOrbit : EllipticalOrbit
	{
		public CometOrbit(double pericenterDistance, double eccentricity, double inclination, double ascendingNode,
		                  double argOfPericenter, double timeOfPericenter, double meanMotion)
			: base(pericenterDistance * 1.495978707E8, eccentricity, inclination, ascendingNode, argOfPericenter, 0, 360 / meanMotion, timeOfPericenter)
		{
		}
	}
}
