/*
 * Names the builders that can lay out a mission's path; MissionData turns its orbit's Kind text
 * into one with Enum.Parse, so a name in Missions.json must match a member exactly, case included.
 */
namespace Evrerel.Sky
{
	/// <summary>
	/// Which orbit builder lays out a mission's path (MissionSolarObject.GetOrbitBuilder).
	/// </summary>
	public enum OrbitKind
	{
		/// <summary>
		/// Members count up from 0 in this order, and Enum.Parse also accepts such a number as
		/// text, so inserting a member changes what a numeric Kind means.
		/// </summary>
		Santa,
		Sputnik,
		Vostok,
		Geocentric,
		LRO,
		Apollo,
		MoonLander,
		Artemis,
		VenusExpress,
		VenusPassing,
		VenusOrbiter,
		Vega,
		Probe,
		Akatsuki,
		Viking,
		MarsOrbiter,
		MarsLander,
		Mangalyaan,
		Pathfinder,
		PlanetExpress,
		PlanetOrbiter,
		PlanetLander,
		Far,
		Mariner,
		Ulysses,
		Cassini,
		SplineLander,
		Galileo,
		Heliocentric,
		Lagrange,
		ICE,
		Genesis,
		Dawn,
		Rosetta,
		Philae,
		Hayabusa,
		Osiris,
		Shoemaker,
		Orbiting,
		Passing,
		Stationary
	}
}
