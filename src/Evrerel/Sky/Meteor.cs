namespace Evrerel.Sky
{
	/// <summary>
	/// A meteor shower: a row of the meteor table (radiant in right ascension hours and
	/// declination degrees). The radiant sits on the sky sphere.
	/// </summary>
	public class Meteor : SkyObject
	{
		public double ra { get; set; }
		public double dec { get; set; }

		public override SkyObjectType type
		{
			get { return SkyObjectType.MeteorShower; }
		}

		public void UpdateRealPosition()
		{
			realPosition = Star.Direction(ra, dec) * Constellation.SkySphereRadius;
			position = realPosition;
		}
	}
}
