using System.Collections.Generic;
using System.Linq;

namespace Evrerel.Sky
{
	/// <summary>
	/// Santa's sleigh: mission 0 of the mission list, flown by its SantaOrbitBuilder. Objects.FillSanta
	/// makes it from 16 to 26 December.
	/// </summary>
	public class Santa : MissionSolarObject
	{
		/// <summary>
		/// The sleigh is framed like a craft of 10 km (in Earth radii).
		/// </summary>
		public double SurfaceRadius
		{
			get { return 10 / 6371.0; }
		}

		public Santa() : this(MissionDataProvider.Instance.AllMissions.First(x => x.id == 0))
		{
		}

		Santa(MissionData data) : base(0, data.name, new BaseSolarObject(data.name, new List<SolarOrbit>(), 10), true)
		{
			baseObject.orbits = new SantaOrbitBuilder().CreateOrbits(this, data, Objects.earth);
		}
	}
}
