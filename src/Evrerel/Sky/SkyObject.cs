using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	/// <summary>
	/// Anything that can be shown, captioned, searched and selected in the sky. Positions are in
	/// Earth radii in the scene's frame (x = ecliptic x, y = ecliptic north, z = ecliptic y):
	/// realPosition is heliocentric, position is relative to the viewer's zero point.
	/// </summary>
	public class SkyObject : IInfoObject
	{
		/// <summary>
		/// Obliquity of the ecliptic at J2000, degrees.
		/// </summary>
		const double Obliquity = 23.4392911;

		public int id { get; set; }

		public string name { get; set; }

		public Vector3D position { get; set; }

		public Vector3D realPosition { get; set; }

		public SolarTrajectoryObject TrajectoryObject { get; set; }

		/// <summary>
		/// The localized title, cached on first read.
		/// </summary>
		protected string title;

		protected List<string> search;

		public virtual SkyObjectType type
		{
			get { return SkyObjectType.None; }
		}

		public virtual string tag
		{
			get { return name; }
		}

		/// <summary>
		/// "name_&lt;tag&gt;" from the name table, or the name itself when there is no entry.
		/// </summary>
		public virtual string Title
		{
			get
			{
				if (title == null)
				{
					string key = "name_" + tag;
					string tt = Localization.Localize(key, "name");
					title = (key == tt) ? name : tt;
				}
				return title;
			}
		}

		public string ShortTitle
		{
			get { return Title; }
		}

		public virtual string Comment
		{
			get { return null; }
		}

		public virtual IList<string> Search
		{
			get
			{
				if (search == null)
				{
					search = new List<string> { Title };
				}
				return search;
			}
		}

		/// <summary>
		/// The search icon under Textures/Interface/Search: the kind's folder and the tag.
		/// </summary>
		public virtual string IconName
		{
			get { return TypeFolder + "/" + tag; }
		}

		/// <summary>
		/// The kind's generic icon, used when the object has none of its own.
		/// </summary>
		public virtual string DefaultIconName
		{
			get { return type == SkyObjectType.Dwarf ? "Dwarfs/Dwarf" : "Other/Search"; }
		}

		public virtual Texture Icon
		{
			get { return Resources.Load<Texture>("Textures/Interface/Search/" + IconName); }
		}

		string TypeFolder
		{
			get
			{
				switch (type)
				{
					case SkyObjectType.Star: return "Stars";
					case SkyObjectType.Planet: return "Planets";
					case SkyObjectType.Dwarf: return "Dwarfs";
					case SkyObjectType.Asteroid: return "Asteroids";
					case SkyObjectType.Comet: return "Comets";
					case SkyObjectType.Satellite: return "Satellites";
					case SkyObjectType.Mission: return "Missions";
					default: return "Other";
				}
			}
		}

		/// <summary>
		/// Asteroids, dwarfs and comets: the bodies built from orbital elements, which the online
		/// refresh replaces.
		/// </summary>
		public bool IsElliptical
		{
			get { return type == SkyObjectType.Asteroid || type == SkyObjectType.Dwarf || type == SkyObjectType.Comet; }
		}

		#region IInfoObject (SolarObject has its own)

		string IInfoObject.galleryTag
		{
			get { return tag; }
		}

		bool IInfoObject.Allowed3D
		{
			get { return false; }
		}

		string IInfoObject.GetFiguresKind()
		{
			return null;
		}

		string IInfoObject.GetInfographicsKind()
		{
			return tag;
		}

		/// <summary>
		/// The figures of a sky object: a localized "&lt;key&gt;_TAG_VALUE_&lt;tag&gt;" text, or its place in
		/// the sky and its magnitude seen by the navigator; null for any other key.
		/// </summary>
		string IInfoObject.GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator)
		{
			string keyTag = key + "_TAG_VALUE_" + tag;
			string text = Localization.Localize(keyTag, "info");
			if (text != keyTag)
				return text;
			switch (key)
			{
				case "RA": return FormatUtils.HourToString(GetRa(navigator.Position(JD) + navigator.Center(JD)));
				case "DEC": return FormatUtils.DegreeToString(GetDec(navigator.Position(JD) + navigator.Center(JD)), true);
				case "AZM": return FormatUtils.DegreeToString(GetAzimuth(JD, navigator), true);
				case "ALT": return FormatUtils.DegreeToString(GetAltitude(JD, navigator), true);
				case "RISE": return FormatUtils.FormatTime(GetRiseTime(JD, navigator), true);
				case "SET": return FormatUtils.FormatTime(GetSetTime(JD, navigator, 0d), true);
				case "VISUAL_MAGNITUDE": return FormatUtils.FormatValue(GetMagnitude(sun, JD, navigator));
			}
			return null;
		}

		#endregion

		/// <summary>
		/// A solar body's radius in Earth radii; 0 for objects of the sky sphere.
		/// </summary>
		public double Radius
		{
			get
			{
				var solar = this as SolarObject;
				return solar != null ? solar.baseObject.Radius : 0;
			}
		}

		public virtual Vector3D GetPosition(double JD, Vector3D zeroPoint)
		{
			return realPosition - zeroPoint;
		}

		/// <summary>
		/// Unit vector from the viewer to the object.
		/// </summary>
		public virtual Vector3D GetDirection(IViewer viewer)
		{
			return GetDirection(viewer.Position);
		}

		public Vector3D GetDirection(Vector3D from)
		{
			return (position - from).normalized;
		}

		/// <summary>
		/// Field of view (degrees) that frames the object; a point object gets one degree.
		/// </summary>
		public virtual double TargetFov(Vector3D from, double JD)
		{
			return 1;
		}

		/// <summary>
		/// A star's catalogue magnitude; other kinds override.
		/// </summary>
		public virtual float GetMagnitude(SkyObject sun, double JD, INavigator navigator)
		{
			return 0;
		}

		/// <summary>
		/// Radians the centre lies below the horizon at rise and set (the body's half size).
		/// </summary>
		protected virtual double RiseSetCorrection
		{
			get { return 0; }
		}

		/// <summary>
		/// Angle sun - object - sun's direction seen from the object, in radians: 0 when the lit
		/// side faces the observer's origin.
		/// </summary>
		public double UnsignedPhaseAngle(SkyObject sun)
		{
			Vector3D toSun = sun.realPosition - realPosition;
			Vector3D toOrigin = -realPosition;
			if (toSun.magnitude == 0 || toOrigin.magnitude == 0)
			{
				return 0;
			}
			return Vector3D.Angle(toSun, toOrigin);
		}

		/// <summary>
		/// Right ascension seen from observer (heliocentric), hours 0..24.
		/// </summary>
		public double GetRa(Vector3D observer)
		{
			Vector3D e = Equatorial(realPosition - observer);
			double ra = Math.Atan2(e.y, e.x) * 12 / Math.PI;
			return ra < 0 ? ra + 24 : ra;
		}

		/// <summary>
		/// Declination seen from observer (heliocentric), degrees.
		/// </summary>
		public double GetDec(Vector3D observer)
		{
			Vector3D e = Equatorial(realPosition - observer);
			return Math.Asin(e.z / e.magnitude) * 180 / Math.PI;
		}

		/// <summary>
		/// Altitude above the navigator's horizon, degrees; NaN when the navigator stands at its
		/// centre and so has no horizon.
		/// </summary>
		public double GetAltitude(double JD, INavigator navigator)
		{
			return Altitude(JD, navigator, RealPositionAt(JD));
		}

		/// <summary>
		/// Azimuth from north through east, degrees 0..360; NaN without a horizon.
		/// </summary>
		public double GetAzimuth(double JD, INavigator navigator)
		{
			Vector3D zenith = Ecliptic(navigator.Position(JD));
			if (zenith.magnitude == 0)
			{
				return double.NaN;
			}
			zenith = zenith.normalized;
			Vector3D dir = Ecliptic(RealPositionAt(JD) - navigator.Position(JD) - navigator.Center(JD)).normalized;
			double s = Obliquity * Math.PI / 180;
			Vector3D pole = new Vector3D(0, Math.Sin(s), Math.Cos(s));
			Vector3D north = (pole - Vector3D.Dot(pole, zenith) * zenith).normalized;
			Vector3D east = Vector3D.Cross(north, zenith);
			double az = Math.Atan2(Vector3D.Dot(dir, east), Vector3D.Dot(dir, north)) * 180 / Math.PI;
			return az < 0 ? az + 360 : az;
		}

		/// <summary>
		/// The JD of the rise within the local day of JD, or NaN if the object does not rise then.
		/// </summary>
		public double GetRiseTime(double JD, INavigator navigator)
		{
			return Crossing(JD, navigator, 0, true);
		}

		/// <summary>
		/// The JD of the set within the local day of JD, or NaN; horizon is the altitude (degrees)
		/// taken as the horizon.
		/// </summary>
		public double GetSetTime(double JD, INavigator navigator, double horizon)
		{
			return Crossing(JD, navigator, horizon, false);
		}

		double Crossing(double JD, INavigator navigator, double horizon, bool rising)
		{
			// Altitude is sampled every 10 minutes over the local day, and the crossing is found
			// by bisection inside the sample interval.
			double h0 = horizon - RiseSetCorrection * 180 / Math.PI;
			double start = TimeUtils.StartOfDay(JD);
			const double step = 1.0 / 144;
			double prev = Altitude(start, navigator, RealPositionAt(start)) - h0;
			for (double t = start + step; t <= start + 1 + 1e-9; t += step)
			{
				double cur = Altitude(t, navigator, RealPositionAt(t)) - h0;
				if (double.IsNaN(cur))
				{
					return double.NaN;
				}
				if (rising ? (prev < 0 && cur >= 0) : (prev >= 0 && cur < 0))
				{
					double a = t - step, b = t;
					for (int i = 0; i < 20; i++)
					{
						double m = (a + b) / 2;
						double hm = Altitude(m, navigator, RealPositionAt(m)) - h0;
						if ((hm >= 0) == rising) b = m; else a = m;
					}
					return (a + b) / 2;
				}
				prev = cur;
			}
			return double.NaN;
		}

		double Altitude(double JD, INavigator navigator, Vector3D objectPosition)
		{
			Vector3D up = navigator.Position(JD);
			if (up.magnitude == 0)
			{
				return double.NaN;
			}
			Vector3D dir = objectPosition - up - navigator.Center(JD);
			return 90 - Vector3D.Angle(up, dir) * 180 / Math.PI;
		}

		/// <summary>
		/// The heliocentric position at another date: solar bodies move, the rest stay.
		/// </summary>
		Vector3D RealPositionAt(double JD)
		{
			var solar = this as SolarObject;
			return solar != null ? solar.baseObject.GetHeliocentricEclipticPosition(JD) : realPosition;
		}

		/// <summary>
		/// Scene frame to right-handed ecliptic (x, y, north).
		/// </summary>
		static Vector3D Ecliptic(Vector3D v)
		{
			return new Vector3D(v.x, v.z, v.y);
		}

		/// <summary>
		/// Scene frame to right-handed equatorial J2000 (x to the equinox, z to the north pole).
		/// </summary>
		static Vector3D Equatorial(Vector3D v)
		{
			Vector3D e = Ecliptic(v);
			double s = Obliquity * Math.PI / 180;
			return new Vector3D(e.x, e.y * Math.Cos(s) - e.z * Math.Sin(s), e.y * Math.Sin(s) + e.z * Math.Cos(s));
		}
	}
}
