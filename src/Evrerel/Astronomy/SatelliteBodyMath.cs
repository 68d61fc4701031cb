using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// An artificial satellite of the Earth on mean elements given in the Earth's mean equator.
	/// </summary>
	public class SatelliteBodyMath : BodyMath
	{
		public SatelliteBodyMath(EllipticalOrbit orbit, IBodyMath earth) : base(orbit, null, earth)
		{
		}
	}
}
