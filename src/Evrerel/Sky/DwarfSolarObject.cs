namespace Evrerel.Sky
{
	/// <summary>
	/// A dwarf planet, from an EllipticalObject row.
	/// </summary>
	public class DwarfSolarObject : SolarObject
	{
		public DwarfSolarObject(EllipticalObject elliptical, BaseSolarObject baseObject)
			: base(elliptical.id, SkyObjectType.Dwarf, elliptical.name, baseObject, false)
		{
			Albedo = elliptical.albedo;
			ObjectModelType = (ModelType)elliptical.hasModel;
		}

		public override string TypeIdentifier
		{
			get { return "Dwarfs"; }
		}
	}
}
