using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	/// <summary>
	/// The Sun, a planet, a moon or a body of the Pluto system, from a PlanetObject row. Its size
	/// and orbit in the orrery come from the row's fake scales.
	/// </summary>
	public class PlanetSolarObject : SolarObject
	{
		public PlanetSolarObject(PlanetObject planet, SolarObject parent, IBodyMath bodyMath, bool isMoon)
			: base(planet.id, SkyObjectType.Planet, planet.name,
			       new BaseSolarObject(planet.name, bodyMath, parent != null ? parent.baseObject : null, planet.radius, true), isMoon)
		{
			_fakeRadiusScale = planet.fakeRadiusScale;
			_fakeOrbitScale = planet.fakeOrbitScale;
			_fakeGlobalScale = planet.fakeGlobalScale;
			IsSelectable = planet.selectable;
			HasMissions = planet.hasMissions;
			ObjectModelType = (ModelType)planet.hasModel;
		}
	}
}
