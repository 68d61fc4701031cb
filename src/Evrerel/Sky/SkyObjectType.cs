namespace Evrerel.Sky
{
	/// <summary>
	/// The kind of a sky object. The number is part of the cross-type object key "type-id", and
	/// CaptionsScript sizes its tables for these twelve values. The second names are the ones
	/// CaptionsScript uses for the same kinds.
	/// </summary>
	public enum SkyObjectType
	{
		None = 0,
		Star = 1,
		Constellation = 2,
		DeepSpace = 3,
		Planet = 4,
		MeteorShower = 5,
		Satellite = 6,
		Asteroid = 7,
		Dwarf = 8,
		Comet = 9,
		Mission = 10,
		Other = 11,

		DeepSpaceObject = DeepSpace,
		DwarfPlanet = Dwarf,
		Meteor = MeteorShower,
		Minor = Comet
	}
}
