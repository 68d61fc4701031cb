using Evrerel.Astronomy.Planets.Celestia.Rotation;

namespace Evrerel.Astronomy.Planets.Celestia
{
	/// <summary>
	/// A uniform rotation from J2000 with the prime meridian at the node then: pole inclination
	/// and equator ascending node in degrees, period in days, turning prograde (counter-clockwise
	/// seen from the pole) or back.
	/// </summary>
	public class SimpleRotationModel : UniformRotationModel
	{
		public SimpleRotationModel(double inclination, double ascendingNode, double period, bool prograde)
			: base(prograde ? period : -period, 0, Time.J2000, inclination, ascendingNode)
		{
		}
	}
}
