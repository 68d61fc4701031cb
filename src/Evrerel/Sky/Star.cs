using System;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	/// <summary>
	/// A named star: a row of the star table (right ascension in hours, declination in degrees,
	/// distance in parsecs, visual magnitude and B-V colour index).
	/// </summary>
	public class Star : SkyObject
	{
		/// <summary>
		/// Earth radii in one parsec (206264.806 AU of 23481.066 Earth radii).
		/// </summary>
		public const double Parsec = 206264.806 * 23481.065876628472;

		public float magnitude { get; set; }
		public float bv { get; set; }
		public double ra { get; set; }
		public double dec { get; set; }
		public double distance { get; set; }

		public override SkyObjectType type
		{
			get { return SkyObjectType.Star; }
		}

		/// <summary>
		/// Point size of the star on the sky mesh: grows by one per magnitude, 1 at magnitude 5.5.
		/// </summary>
		public float MagnitudeIndex
		{
			get { return Mathf.Clamp(6.5f - magnitude, 0.5f, 8f); }
		}

		/// <summary>
		/// Colour of a black body of the star's temperature, from the B-V index (Ballesteros' formula
		/// for the temperature).
		/// </summary>
		public Color color
		{
			get
			{
				double t = 4600 * (1 / (0.92 * bv + 1.7) + 1 / (0.92 * bv + 0.62));
				return ColorByTemperature(t);
			}
		}

		/// <summary>
		/// Brighter (smaller magnitude) first.
		/// </summary>
		public static int Compare(Star x, Star y)
		{
			return x.magnitude.CompareTo(y.magnitude);
		}

		/// <summary>
		/// The catalogue magnitude, whatever the date and place.
		/// </summary>
		public override float GetMagnitude(SkyObject sun, double JD, INavigator navigator)
		{
			return magnitude;
		}

		/// <summary>
		/// Places the star at its distance in the direction of its equatorial coordinates.
		/// </summary>
		public void UpdateRealPosition()
		{
			realPosition = Direction(ra, dec) * (distance * Parsec);
			position = realPosition;
		}
		/// <summary>
		/// Unit vector in the scene frame (x = ecliptic x, y = ecliptic north, z = ecliptic y) toward
		/// equatorial J2000 coordinates: right ascension in hours, declination in degrees.
		/// </summary>
		public static Vector3D Direction(double ra, double dec)
		{
			double a = ra * Math.PI / 12, d = dec * Math.PI / 180, e = 23.4392911 * Math.PI / 180;
			double x = Math.Cos(d) * Math.Cos(a), y = Math.Cos(d) * Math.Sin(a), z = Math.Sin(d);
			// Equatorial to ecliptic: a turn about x by the obliquity.
			return new Vector3D(x, -y * Math.Sin(e) + z * Math.Cos(e), y * Math.Cos(e) + z * Math.Sin(e));
		}

		/// <summary>
		/// Colour of a black body at the given temperature in kelvins (Tanner Helland's fit of
		/// 1000 to 40000 K).
		/// </summary>
		static Color ColorByTemperature(double kelvin)
		{
			double t = Math.Max(1000, Math.Min(40000, kelvin)) / 100;
			double r = t <= 66 ? 255 : 329.698727446 * Math.Pow(t - 60, -0.1332047592);
			double g = t <= 66 ? 99.4708025861 * Math.Log(t) - 161.1195681661 : 288.1221695283 * Math.Pow(t - 60, -0.0755148492);
			double b = t >= 66 ? 255 : t <= 19 ? 0 : 138.5177312231 * Math.Log(t - 10) - 305.0447927307;
			return new Color(Channel(r), Channel(g), Channel(b));
		}

		static float Channel(double value)
		{
			return (float)(Math.Max(0, Math.Min(255, value)) / 255);
		}
	}
}
