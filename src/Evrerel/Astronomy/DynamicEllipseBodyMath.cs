using System;
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Astronomy
{
	/// <summary>
	/// An ellipse (in frame) whose elements may change with time: each delegate that is set
	/// replaces the element of the starting orbit (pericenter in km, angles in degrees, the plane
	/// as a rotation in the frame's Unity-like axes). Without Epoches the mean anomaly runs with
	/// the starting orbit's period. Epoches, when set, are the pericenter passages: between two of
	/// them the mean anomaly runs once round (plus the mean anomaly at epoch), so the phase stays
	/// continuous while the period follows Kepler's third law. GetCorrection is added to the
	/// position (Earth radii).
	/// </summary>
	public class DynamicEllipseBodyMath : BaseBodyMath
	{
		public delegate double GetPericenterDelegate(double jd);
		public delegate double GetEccentricityDelegate(double jd);
		public delegate double GetAscendingNodeDelegate(double jd);
		public delegate double GetMeanAnomalyInEpochDelegate(double jd);

		readonly EllipticalOrbit orbit;
		readonly ReferenceFrame frame;

		public GetPericenterDelegate GetPericenter { get; set; }
		public GetEccentricityDelegate GetEccentricity { get; set; }
		public GetAscendingNodeDelegate GetAscendingNode { get; set; }
		public GetMeanAnomalyInEpochDelegate GetMeanAnomalyInEpoch { get; set; }
		public Func<double, double> GetInclination { get; set; }
		public Func<double, QuaternionD> GetPlaneRotation { get; set; }
		public Func<double, Vector3D> GetCorrection { get; set; }
		public List<double> Epoches { get; set; }

		public DynamicEllipseBodyMath(EllipticalOrbit orbit, ReferenceFrame frame)
		{
			this.orbit = orbit;
			this.frame = frame;
		}

		double Pericenter(double jd)
		{
			return GetPericenter != null ? GetPericenter(jd) : orbit.pericenterDistance;
		}

		double Eccentricity(double jd)
		{
			return GetEccentricity != null ? GetEccentricity(jd) : orbit.eccentricity;
		}

		double MeanAnomalyInEpoch(double jd)
		{
			return GetMeanAnomalyInEpoch != null ? GetMeanAnomalyInEpoch(jd) : orbit.meanAnomalyAtEpoch;
		}

		// The period at jd from the semi-major axis then, by Kepler's third law.
		double KeplerPeriod(double jd)
		{
			double a0 = orbit.pericenterDistance / (1 - orbit.eccentricity);
			double a = Pericenter(jd) / (1 - Eccentricity(jd));
			return orbit.period * Math.Pow(a / a0, 1.5);
		}

		public int EpochIndex(double jd)
		{
			int i = 0;
			while (i + 1 < Epoches.Count && Epoches[i + 1] <= jd)
			{
				i++;
			}
			return i;
		}

		// Mean anomaly in degrees.
		double MeanAnomaly(double jd)
		{
			double m0 = MeanAnomalyInEpoch(jd);
			if (Epoches == null || Epoches.Count == 0)
			{
				return m0 + 360 * (jd - orbit.epoch) / orbit.period;
			}
			int k = EpochIndex(jd);
			if (jd >= Epoches[0] && k + 1 < Epoches.Count)
			{
				return m0 + 360 * (jd - Epoches[k]) / (Epoches[k + 1] - Epoches[k]);
			}
			return m0 + 360 * (jd - Epoches[k]) / KeplerPeriod(jd);
		}

		/// <summary>
		/// Fills Epoches with the pericenter passages from the one before startJD (in the phase the
		/// orbit has without them) up to finishJD, each a period (at that passage) after the last,
		/// and returns the last one not after finishJD.
		/// </summary>
		public double CalculateDynamicPeriods(double startJD, double finishJD)
		{
			Epoches = null;
			double turns = (MeanAnomaly(startJD) - MeanAnomalyInEpoch(startJD)) / 360;
			double jd = startJD - (turns - Math.Floor(turns)) * KeplerPeriod(startJD);
			var epoches = new List<double> { jd };
			double last = jd;
			while (jd <= finishJD)
			{
				last = jd;
				jd += KeplerPeriod(jd);
				epoches.Add(jd);
			}
			Epoches = epoches;
			return last;
		}

		public override double OrbitPeriod(double jd)
		{
			if (Epoches != null && Epoches.Count > 1 && jd >= Epoches[0])
			{
				int k = EpochIndex(jd);
				if (k + 1 < Epoches.Count)
				{
					return Epoches[k + 1] - Epoches[k];
				}
			}
			return KeplerPeriod(jd);
		}

		QuaternionD Plane(double jd)
		{
			if (GetPlaneRotation != null)
			{
				return GetPlaneRotation(jd);
			}
			if (GetInclination != null || GetAscendingNode != null)
			{
				return EllipticalOrbit.PlaneRotation(GetInclination != null ? GetInclination(jd) : orbit.inclination,
				                                     GetAscendingNode != null ? GetAscendingNode(jd) : orbit.ascendingNode,
				                                     orbit.argOfPericenter);
			}
			return orbit.orbitPlaneRotation;
		}

		protected override Vector3D Position(double jd)
		{
			Vector3D p = EllipticalOrbit.Position(MeanAnomaly(jd) * Math.PI / 180, Pericenter(jd), Eccentricity(jd), Plane(jd));
			p = BodyMath.FrameToEcliptic(frame, jd) * p / 6371.0;
			return GetCorrection != null ? p + GetCorrection(jd) : p;
		}

		public override double OrbitSize(double jd)
		{
			double e = Eccentricity(jd);
			return e < 1 ? Pericenter(jd) * (1 + e) / (1 - e) / 6371.0 : base.OrbitSize(jd);
		}
	}
}
