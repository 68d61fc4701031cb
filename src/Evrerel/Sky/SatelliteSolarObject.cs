using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Sky
{
	/// <summary>
	/// An artificial satellite of the Earth from a satellite category: its mean elements (in the
	/// Earth's mean equator) after its launch. Its id and tag are the NORAD catalogue number.
	/// </summary>
	public class SatelliteSolarObject : MissionSolarObject
	{
		public SatelliteSolarObject(SatelliteObject satellite, string name, EllipticalOrbit orbit)
			: base(satellite.noradID, name, new BaseSolarObject(name, new SolarOrbit(name, Objects.earth.baseObject, SolarOrbit.OrbitType.Orbiting,
			       new SatelliteBodyMath(orbit, Objects.earth.baseObject.orbits[0].bodyMath), OrbitBuilder.IsRegular(orbit.eccentricity)), 10), satellite)
		{
			_type = SkyObjectType.Satellite;
			typeString = ((int)_type).ToString();
			objString = typeString + "-" + idString;
		}

		/// <summary>
		/// Whether the sky's date lies between the launch and the end of the orbit.
		/// </summary>
		public bool IsValidTime
		{
			get
			{
				double jd = TimeManager.Instance.JD;
				return jd >= LaunchJD && jd <= StopJD;
			}
		}

		/// <summary>
		/// The search row's text: the name and the catalogue number.
		/// </summary>
		public static string GetSearchName(string name, string id)
		{
			return string.Format("{0} ({1})", name, id);
		}
	}
}
