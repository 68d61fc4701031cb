namespace Evrerel.Astronomy.Planets.Celestia
{
	/// <summary>
	/// An open orbit (eccentricity above 1). meanMotion is in degrees per day; the mean anomaly is
	/// zero at the time of pericenter.
	/// </summary>
	public class HyperbolicOrbit : EllipticalOrbit
	{
		public HyperbolicOrbit(double pericenterDistance, double eccentricity, double inclination, double ascendingNode,
		                       double argOfPericenter, double timeOfPericenter, double meanMotion)
			: base(pericenterDistance, eccentricity, inclination, ascendingNode, argOfPericenter, 0, 360 / meanMotion, timeOfPericenter)
		{
		}
	}
}
