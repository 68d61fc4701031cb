using Evrerel.MathLib;

namespace Evrerel.Sky
{
	/// <summary>
	/// Where the observer stands at a date: Center is the heliocentric position of the body the
	/// observer is on, Position the observer's offset from that centre (its length is the
	/// distance from the centre; zero when the observer is at the centre).
	/// </summary>
	public interface INavigator
	{
		Vector3D Center(double JD);
		Vector3D Position(double JD);
	}
}
