namespace Evrerel.Sky
{
	/// <summary>
	/// An asteroid or a comet, from an EllipticalObject row.
	/// </summary>
	public class SmallSolarObject : SolarObject
	{
		public SmallSolarObject(EllipticalObject elliptical, BaseSolarObject baseObject)
			: base(elliptical.id, elliptical.type, elliptical.name, baseObject, false)
		{
			Albedo = elliptical.albedo;
			ObjectModelType = (ModelType)elliptical.hasModel;
		}
	}
}
