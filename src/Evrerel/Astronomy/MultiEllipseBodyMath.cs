using System;
using System.Collections.Generic;
using System.Globalization;
using Evrerel.MathLib;
using Evrerel.Astronomy.Planets.Celestia;
using UnityEngine;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// A body moving on a series of ellipses: each holds from its epoch to the next one's (the
	/// first also before, the last also after). GetCorrection, when set, is added to the position.
	///
	/// Element file: a text asset under Resources, loaded by its path without extension
	/// ("MissionOrbits/CassiniElements" = Resources/MissionOrbits/CassiniElements.txt). One ellipse
	/// per line:
	///     epoch pericenter eccentricity inclination node argOfPericenter meanAnomaly period
	/// the epoch as a Julian date, the pericenter distance in km, angles in degrees (ecliptic J2000,
	/// relative to the parent; the mean anomaly at the epoch) and the period in days, separated by
	/// spaces or tabs, '.' as the decimal point, epochs increasing. Blank lines and lines starting
	/// with '#' are skipped.
	/// </summary>
	public class MultiEllipseBodyMath : BaseBodyMath
	{
		readonly List<EllipticalOrbit> orbits;
		readonly ReferenceFrame orbitFrame;

		public Func<double, Vector3D> GetCorrection { get; set; }

		public MultiEllipseBodyMath(string path) : this(ReadElements(path))
		{
		}

		public MultiEllipseBodyMath(List<EllipticalOrbit> orbits)
		{
			this.orbits = orbits;
			orbitFrame = BodyMath.EclipticFrame;
		}

		/// <summary>
		/// Ellipses in the mean equator of orbitFrameBody, with a rotation in bodyFrame.
		/// </summary>
		public MultiEllipseBodyMath(List<EllipticalOrbit> orbits, RotationModel rotationModel, ReferenceFrame bodyFrame, IBodyMath orbitFrameBody)
		{
			this.orbits = orbits;
			this.rotationModel = rotationModel;
			this.bodyFrame = bodyFrame;
			orbitFrame = new BodyMeanEquatorFrame(orbitFrameBody);
		}

		static List<EllipticalOrbit> ReadElements(string path)
		{
			TextAsset asset = Resources.Load<TextAsset>(path);
			if (asset == null)
			{
				throw new ArgumentException("No elements " + path);
			}
			var orbits = new List<EllipticalOrbit>();
			foreach (string line in asset.text.Split('\n'))
			{
				string trimmed = line.Trim();
				if (trimmed.Length == 0 || trimmed[0] == '#')
				{
					continue;
				}
				string[] parts = trimmed.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				double[] v = new double[8];
				for (int i = 0; i < 8; i++)
				{
					v[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
				}
				orbits.Add(new EllipticalOrbit(v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[0]));
			}
			return orbits;
		}

		public double FirstJD
		{
			get { return orbits[0].epoch; }
		}

		public double LastJD
		{
			get { return orbits[orbits.Count - 1].epoch; }
		}

		public EllipticalOrbit FirstOrbit
		{
			get { return orbits[0]; }
		}

		public double MaxEccentricity
		{
			get
			{
				double max = 0;
				foreach (EllipticalOrbit orbit in orbits)
				{
					max = Math.Max(max, orbit.eccentricity);
				}
				return max;
			}
		}

		EllipticalOrbit OrbitAt(double jd)
		{
			int i = 0;
			while (i + 1 < orbits.Count && orbits[i + 1].epoch <= jd)
			{
				i++;
			}
			return orbits[i];
		}

		protected override Vector3D Position(double jd)
		{
			Vector3D p = BodyMath.FrameToEcliptic(orbitFrame, jd) * OrbitAt(jd).PositionAtTime(jd) / 6371.0;
			return GetCorrection != null ? p + GetCorrection(jd) : p;
		}

		public override double OrbitPeriod(double jd)
		{
			return OrbitAt(jd).Period;
		}

		public override double OrbitSize(double jd)
		{
			return OrbitAt(jd).BoundingRadius(jd) / 6371.0;
		}
	}
}
