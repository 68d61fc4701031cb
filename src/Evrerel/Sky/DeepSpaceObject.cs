namespace Evrerel.Sky
{
	/// <summary>
	/// A galaxy, nebula or cluster: a row of the deep-sky table (right ascension in hours,
	/// declination in degrees). It sits on the sky sphere.
	/// </summary>
	public class DeepSpaceObject : SkyObject
	{
		public double ra { get; set; }
		public double dec { get; set; }

		public override SkyObjectType type
		{
			get { return SkyObjectType.DeepSpace; }
		}

		public void UpdateRealPosition()
		{
			realPosition = Star.Direction(ra, dec) * Constellation.SkySphereRadius;
			position = realPosition;
		}
	}
}
