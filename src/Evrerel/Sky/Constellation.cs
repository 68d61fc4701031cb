using System;

namespace Evrerel.Sky
{
	/// <summary>
	/// A constellation: a row of the constellation table (centre in right ascension hours and
	/// declination degrees, angular radius in degrees, brightness as the flux of its brightest
	/// star relative to magnitude 0). It sits on the sky sphere.
	/// </summary>
	public class Constellation : SkyObject
	{
		/// <summary>
		/// Radius of the sphere the constellations, deep-sky objects and meteor radiants are
		/// drawn on, in Earth radii (1000 parsecs).
		/// </summary>
		public const double SkySphereRadius = 1000 * Star.Parsec;

		public double ra { get; set; }
		public double dec { get; set; }
		public double radius { get; set; }
		public float brightness { get; set; }

		public override SkyObjectType type
		{
			get { return SkyObjectType.Constellation; }
		}

		/// <summary>
		/// The figure's radius on the sky sphere, in Earth radii.
		/// </summary>
		public double RadiusInScene
		{
			get { return SkySphereRadius * Math.Tan(radius * Math.PI / 180); }
		}

		public void UpdateRealPosition()
		{
			realPosition = Star.Direction(ra, dec) * SkySphereRadius;
			position = realPosition;
		}
	}
}
