/*
 * Returns one stationary orbit, built by the base class from the mission data and the parent
 * object.
 */
using Evrerel.MathLib;
using System.Collections.Generic;

namespace Evrerel.Sky
{
	public class StationaryOrbitBuilder : OrbitBuilder
	{
		public StationaryOrbitBuilder()
		{
		}

		public override List<SolarOrbit> CreateOrbits(SolarObject obj,
			MissionData missionData, SolarObject parent)
		{
			return new List<SolarOrbit>() { CreateStationary(missionData, parent) };
		}
	}
}
