using Evrerel.MathLib;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The observer the info figures are given for (distance from the Earth, magnitude, right
	/// ascension and declination): at the Earth's centre.
	/// </summary>
	public class EarthNavigator : INavigator
	{
		public Vector3D Center(double JD)
		{
			return Objects.earth.baseObject.GetHeliocentricEclipticPosition(JD);
		}

		public Vector3D Position(double JD)
		{
			return Vector3D.zero;
		}
	}
}
