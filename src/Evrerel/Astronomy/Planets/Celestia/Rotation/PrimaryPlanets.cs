using System;
using Evrerel.MathLib;

namespace Evrerel.Astronomy.Planets.Celestia.Rotation
{
	/// <summary>
	/// The Sun, the planets, the Pluto barycentre and the Moon. Planet orbits: JPL approximate
	/// planetary elements (Standish, 1800-2050) at J2000, ecliptic J2000, heliocentric; the period
	/// comes from the mean-longitude rate. Rotation: IAU WGCCRE pole (right ascension and
	/// declination, Earth mean equator J2000) and prime meridian W = W0 + rate * days. The Sun's
	/// pole is taken as the ecliptic pole, so orbits given in its mean equator (the asteroids and
	/// comets of SolarConstructor) stay ecliptic.
	/// </summary>
	public static class PrimaryPlanets
	{
		public const double J2000 = 2451545.0;
		public const double AU = 149597870.7;

		public static IBodyMath sun { get; } = new BodyMath(null, new UniformRotationModel(360 / 14.1844, 84.176, J2000, 0, 0),
		                                                     BodyMath.EclipticFrame, BodyMath.EclipticFrame);

		//                                                   a AU        e           I            L              long.peri      node           L rate/century      pole RA     pole Dec   W0        W rate
		public static IBodyMath mercury { get; } = Planet(0.38709927, 0.20563593, 7.00497902, 252.25032350, 77.45779628, 48.33076593, 149472.67411175, 281.0103, 61.4155, 329.5988, 6.1385108);
		public static IBodyMath venus { get; } = Planet(0.72333566, 0.00677672, 3.39467605, 181.97909950, 131.60246718, 76.67984255, 58517.81538729, 272.76, 67.16, 160.20, -1.4813688);
		// The Earth-Moon barycentre's elements; the Earth is at most 4700 km from it.
		public static IBodyMath earth { get; } = Planet(1.00000261, 0.01671123, -0.00001531, 100.46457166, 102.93768193, 0.0, 35999.37244981, 0.0, 90.0, 190.147, 360.9856235);
		public static IBodyMath mars { get; } = Planet(1.52371034, 0.09339410, 1.84969142, -4.55343205, -23.94362959, 49.55953891, 19140.30268499, 317.68143, 52.88650, 176.630, 350.89198226);
		public static IBodyMath jupiter { get; } = Planet(5.20288700, 0.04838624, 1.30439695, 34.39644051, 14.72847983, 100.47390909, 3034.74612775, 268.056595, 64.495303, 284.95, 870.5360000);
		public static IBodyMath saturn { get; } = Planet(9.53667594, 0.05386179, 2.48599187, 49.95424423, 92.59887831, 113.66242448, 1222.49362201, 40.589, 83.537, 38.90, 810.7939024);
		public static IBodyMath uranus { get; } = Planet(19.18916464, 0.04725744, 0.77263783, 313.23810451, 170.95427630, 74.01692503, 428.48202785, 257.311, -15.175, 203.81, -501.1600928);
		public static IBodyMath neptune { get; } = Planet(30.06992276, 0.00859048, 1.77004347, -55.12002969, 44.96476227, 131.78422574, 218.45945325, 299.36, 43.46, 249.978, 541.1397757);
		// The Pluto-Charon barycentre: an orbit only (PlutoSystem holds the two bodies).
		public static IBodyMath pluto { get; } = new BodyMath(PlanetOrbit(39.48211675, 0.24882730, 17.14001206, 238.92903833, 224.06891629, 110.30393684, 145.20780515),
		                                                      null, BodyMath.EclipticFrame, BodyMath.EclipticFrame);

		public static IBodyMath moon { get; } = new BodyMath(new MeanMoonOrbit(), Rotation(269.9949, 66.5392, 38.3213, 13.17635815),
		                                                     BodyMath.EquatorFrame, BodyMath.EclipticFrame);

		static EllipticalOrbit PlanetOrbit(double a, double e, double inclination, double meanLongitude, double longitudeOfPeri, double node, double meanLongitudeRate)
		{
			return new EllipticalOrbit(a * (1 - e) * AU, e, inclination, node, longitudeOfPeri - node, meanLongitude - longitudeOfPeri,
			                           360 * 36525 / meanLongitudeRate, J2000);
		}

		static IBodyMath Planet(double a, double e, double inclination, double meanLongitude, double longitudeOfPeri, double node, double meanLongitudeRate,
		                        double poleRA, double poleDec, double w0, double wRate)
		{
			return new BodyMath(PlanetOrbit(a, e, inclination, meanLongitude, longitudeOfPeri, node, meanLongitudeRate),
			                    Rotation(poleRA, poleDec, w0, wRate), BodyMath.EquatorFrame, BodyMath.EclipticFrame);
		}

		/// <summary>
		/// A moon on mean elements relative to its planet's mean equator (a in km, angles in
		/// degrees, period in days), with its IAU rotation.
		/// </summary>
		public static IBodyMath Moon(IBodyMath planet, double a, double e, double argOfPeri, double meanAnomaly, double inclination, double node, double period,
		                             double poleRA, double poleDec, double w0, double wRate)
		{
			return new BodyMath(new EllipticalOrbit(a * (1 - e), e, inclination, node, argOfPeri, meanAnomaly, period, J2000),
			                    Rotation(poleRA, poleDec, w0, wRate), BodyMath.EquatorFrame, planet);
		}

		/// <summary>
		/// Uniform rotation from an IAU pole and prime meridian. A negative rate (retrograde spin)
		/// is written as a positive spin about the opposite pole.
		/// </summary>
		public static UniformRotationModel Rotation(double poleRA, double poleDec, double w0, double wRate)
		{
			if (wRate < 0)
			{
				poleRA += 180;
				poleDec = -poleDec;
				w0 = -w0;
				wRate = -wRate;
			}
			return new UniformRotationModel(360 / wRate, w0, J2000, 90 - poleDec, 90 + poleRA);
		}

		/// <summary>
		/// The Moon's mean orbit, ecliptic J2000: mean longitude, mean anomaly and node from Meeus
		/// (Astronomical Algorithms, ch. 47), so the node regresses in 18.6 years and the perigee
		/// advances in 8.85 years. Semi-major axis 384400 km, eccentricity 0.0549, inclination
		/// 5.145 degrees.
		/// </summary>
		class MeanMoonOrbit : Orbit
		{
			const double A = 384400;
			const double E = 0.0549;
			const double Inclination = 5.145;

			public override Vector3D PositionAtTime(double jd)
			{
				double T = (jd - J2000) / 36525;
				double L = 218.3164477 + 481267.88123421 * T;
				double M = 134.9633964 + 477198.8675055 * T;
				double node = 125.0445479 - 1934.1362891 * T;
				double argOfPerigee = (L - M) - node;
				return EllipticalOrbit.Position(M * Math.PI / 180, A * (1 - E), E, EllipticalOrbit.PlaneRotation(Inclination, node, argOfPerigee));
			}

			public override double Period
			{
				get { return 27.321661; }
			}

			public override double BoundingRadius(double jd)
			{
				return A * (1 + E);
			}
		}
	}
}
