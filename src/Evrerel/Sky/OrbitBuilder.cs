/*
 * Builds the ordered list of SolarOrbit segments that together describe one spacecraft's path.
 * Each builder subclass overrides CreateOrbits and loads trajectory data named by a
 * "MissionOrbits/" path. It wraps each data source in a SolarOrbit tied to a central body and sets
 * startJD/finishJD so the segments follow one another in time. Base-class helpers such as
 * CreateLaunch, CreateDefault, CreateStationary, IsRegular and LaunchLonLatAlt supply launch,
 * default and surface pieces. Several builders adjust one data source so it meets the next,
 * through correction callbacks or FinishCorrection/StartCorrection calls. The Apollo builder
 * instead derives its segments from fixed timelines chosen by object id.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using Evrerel.MathLib;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Sky
{
	public class DefaultOrbitBuilder : OrbitBuilder
	{
		/// <summary>
		/// Returns exactly one segment, built from missionData and parent; obj does not enter the
		/// result.
		/// </summary>
		public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
		{
			return new List<SolarOrbit>() { CreateDefault(missionData, parent) };
		}
	}

	public class FarOrbitBuilder : OrbitBuilder
	{
		/// <summary>
		/// Produces a launch from Earth followed by a single Sun-centred spline named after obj.
		/// </summary>
		public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
		{
			BaseSolarObject earth = Objects.earth.baseObject;
			BaseSolarObject sun = Objects.sun.baseObject;

			// The data path is "MissionOrbits/" plus the object's name, so each object needs its
			// own spline data under that name.
			SplineBodyMath splineMath = new SplineBodyMath("MissionOrbits/" + obj.name);
			SolarOrbit spline = new SolarOrbit(obj.name + " spline", sun, SolarOrbit.OrbitType.Passing, splineMath, false);
			spline.startJD = splineMath.FirstJD;
			// Extends the segment 3650 days (10 × 365) past the last spline date. For example, a
			// LastJD of 2450000 gives a finishJD of 2453650.
			spline.finishJD = splineMath.LastJD + 365 * 10;
			// The launch receives the spline and its first date, which is also the date the spline
			// segment starts, so launch and spline meet at the same moment.
			SolarOrbit launch = CreateLaunch(missionData, earth, splineMath, splineMath.FirstJD);

			return new List<SolarOrbit>() { launch, spline };
		}
	}

	public class GalileoOrbitBuilder : OrbitBuilder
	{
		/// <summary>
		/// Produces three chained segments: an Earth launch, a Sun-centred cruise spline, then a
		/// spline around the parent body.
		/// </summary>
		public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
		{
			BaseSolarObject earth = Objects.earth.baseObject;
			BaseSolarObject sun = Objects.sun.baseObject;
			BaseSolarObject jupiter = parent.baseObject;

			// Paths here use missionData.name, not obj.name, unlike the Far and Cassini builders.
			SplineBodyMath sunSpline = new SplineBodyMath("MissionOrbits/" + missionData.name + "Sun");
			SolarOrbit spline = new SolarOrbit(missionData.name + " splineSun", sun, SolarOrbit.OrbitType.Passing, sunSpline, false);
			spline.startJD = sunSpline.FirstJD;
			spline.finishJD = sunSpline.LastJD;
			SolarOrbit launch = CreateLaunch(missionData, earth, sunSpline, sunSpline.FirstJD);

			SplineBodyMath jupiterSpline = new SplineBodyMath("MissionOrbits/" + missionData.name + "Jupiter");
			// Limits the Jupiter-relative spline's valid range to its own last sample date.
			jupiterSpline.MaxValidDate = jupiterSpline.LastJD;
			SolarOrbit jupiterOrbit = new SolarOrbit(missionData.name + " splineJupiter", jupiter, SolarOrbit.OrbitType.Orbiting, jupiterSpline, false);
			// Starts at the Sun spline's last date rather than this spline's FirstJD, so the two
			// segments meet with no gap between them.
			jupiterOrbit.startJD = sunSpline.LastJD;
			jupiterOrbit.finishJD = jupiterSpline.LastJD;

			return new List<SolarOrbit>() { launch, spline, jupiterOrbit };
		}
	}

	public class CassiniOrbitBuilder : OrbitBuilder
	{
		/// <summary>
		/// Chains an Earth launch, a Sun-centred spline, a Saturn-relative spline and a set of
		/// Saturn-centred ellipses, each starting at the previous one's last date.
		/// </summary>
		public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
		{
			BaseSolarObject earth = Objects.earth.baseObject;
			BaseSolarObject sun = Objects.sun.baseObject;
			// Saturn is found by tag, whatever parent is passed in.
			BaseSolarObject saturn = Objects.Instance.SolarObjectByTag("Saturn").baseObject;

			SplineBodyMath sunSpline = new SplineBodyMath("MissionOrbits/" + obj.name + "Sun");
			SolarOrbit splineSun = new SolarOrbit(obj.name + " splineSun", sun, SolarOrbit.OrbitType.Passing, sunSpline, false);
			splineSun.startJD = sunSpline.FirstJD;
			splineSun.finishJD = sunSpline.LastJD;

			SplineBodyMath sturnSpline = new SplineBodyMath("MissionOrbits/" + obj.name + "Saturn");
			SolarOrbit splineSaturn = new SolarOrbit(obj.name + " splineSaturn", saturn, SolarOrbit.OrbitType.Passing, sturnSpline, false);
			splineSaturn.startJD = sunSpline.LastJD;
			splineSaturn.finishJD = sturnSpline.LastJD;

			SolarOrbit launch = CreateLaunch(missionData, earth, sunSpline, sunSpline.FirstJD);

			// The ellipse data's final position gets a correction that is blended in only over its
			// last stretch of dates.
			MultiEllipseBodyMath elements = new MultiEllipseBodyMath("MissionOrbits/" + obj.name + "Elements");
			Vector3D lastPos = elements.GetPosition(elements.LastJD);
			// Offset that moves the final position radially onto a sphere of radius saturn.Radius,
			// keeping its direction.
			Vector3D correction = lastPos.normalized * saturn.Radius - lastPos;
			double fromApoapsis = 3.214;
			// The correction window covers the last 3.214 days of the ellipse data.
			double correctionJD = elements.LastJD - fromApoapsis;
			// Before correctionJD the offset is zero. After that it grows linearly and reaches the
			// full offset at elements.LastJD. For example, 1.607 days before LastJD the weight is
			// 0.5, so half the offset is applied.
			elements.GetCorrection = (jd) => {
				if (jd < correctionJD)
					return Vector3D.zero;
				double weight = (jd - correctionJD) / fromApoapsis;
				return correction * weight;
			};
			// The regularity flag depends on the largest eccentricity in the set.
			SolarOrbit orbit = new SolarOrbit(obj.name + " ellipses", saturn, SolarOrbit.OrbitType.Orbiting, elements, IsRegular(elements.MaxEccentricity), 1);
			orbit.startJD= sturnSpline.LastJD;
			orbit.finishJD = elements.LastJD;
			// MaxValidDate is set after the correction callback, and it stops at the same date
			// where the correction reaches full weight.
			elements.MaxValidDate = elements.LastJD;
			return new List<SolarOrbit>() { launch, splineSun, splineSaturn, orbit };
		}
	}
	public class DawnOrbitBuilder : OrbitBuilder {
		/// <summary>
		/// Builds seven consecutive segments: launch, Sun cruise A, Vesta approach, Vesta ellipses,
		/// Sun cruise B, Ceres approach and Ceres ellipses.
		/// </summary>
		public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
		{
			BaseSolarObject earth = Objects.earth.baseObject;
			BaseSolarObject sun = Objects.sun.baseObject;
			BaseSolarObject vesta = Objects.Instance.SolarObjectByTag("Vesta").baseObject;
			BaseSolarObject ceres = Objects.Instance.SolarObjectByTag("Ceres").baseObject;

			// Hand-off dates shared by adjacent segments: each constant is one segment's finishJD
			// and the next one's startJD, so changing one moves both sides of that boundary.
			const double SunFinishJD = 2455762.95;
			const double VestaFinishJD = 2455778.25;
			const double VestaElementsFinishJD = 2456171.55;
			const double CeresFinishJD = 2457087.500;
			const double CeresElementsFinishJD = 2457134.500;

			SplineBodyMath sunSpline = new SplineBodyMath("MissionOrbits/" + obj.name + "SunA");
			SolarOrbit splineSunA = new SolarOrbit(obj.name + " splineSunA", sun, SolarOrbit.OrbitType.Passing, sunSpline, false);
			splineSunA.startJD = sunSpline.FirstJD;
			// Ends at the fixed hand-off date, not at sunSpline.LastJD.
			splineSunA.finishJD = SunFinishJD;

			SolarOrbit launch = CreateLaunch(missionData, earth, sunSpline, sunSpline.FirstJD);

			SplineBodyMath vestaSpline = new SplineBodyMath("MissionOrbits/" + obj.name + "Vesta");
			SolarOrbit splineVesta = new SolarOrbit(obj.name + " splineVesta", vesta, SolarOrbit.OrbitType.Orbiting, vestaSpline, false);
			splineVesta.startJD = SunFinishJD;
			splineVesta.finishJD = VestaFinishJD;
			// Adjusts the end of the first Sun spline against the Vesta spline at the hand-off
			// date, with 30 as the last argument.
			sunSpline.FinishCorrection(vestaSpline, SunFinishJD, 30);

			MultiEllipseBodyMath vestaElements = new MultiEllipseBodyMath("MissionOrbits/" + obj.name + "VestaElements");
			SolarOrbit ellipseVesta = new SolarOrbit(obj.name + " ellipseVesta", vesta, SolarOrbit.OrbitType.Orbiting, vestaElements, IsRegular(vestaElements.MaxEccentricity), 1);
			ellipseVesta.startJD = VestaFinishJD;
			ellipseVesta.finishJD = VestaElementsFinishJD;

			SplineBodyMath sunSpline2 = new SplineBodyMath("MissionOrbits/" + obj.name + "SunB");
			SolarOrbit splineSunB = new SolarOrbit(obj.name + " splineSunB", sun, SolarOrbit.OrbitType.Passing, sunSpline2, false);
			splineSunB.startJD = VestaElementsFinishJD;
			splineSunB.finishJD = CeresFinishJD;
			// The second Sun spline is adjusted at its start against the Vesta ellipses, at the
			// date where those ellipses end.
			sunSpline2.StartCorrection(vestaElements, VestaElementsFinishJD, 30);

			SplineBodyMath ceresSpline = new SplineBodyMath("MissionOrbits/" + obj.name + "Ceres");
			SolarOrbit splineCeres = new SolarOrbit(obj.name + " splineCeres", ceres, SolarOrbit.OrbitType.Orbiting, ceresSpline, false);
			splineCeres.startJD = CeresFinishJD;
			splineCeres.finishJD = CeresElementsFinishJD;
			// The same spline is also adjusted at its end against the Ceres spline, so it is
			// fitted at both ends.
			sunSpline2.FinishCorrection(ceresSpline, CeresFinishJD, 30);

			MultiEllipseBodyMath ceresElements = new MultiEllipseBodyMath("MissionOrbits/" + obj.name + "CeresElements");
			// Unlike the Vesta ellipses, this one passes false for regularity instead of calling
			// IsRegular.
			SolarOrbit ellipseCeres = new SolarOrbit(obj.name + " ellipseCeres", ceres, SolarOrbit.OrbitType.Orbiting, ceresElements, false);
			ellipseCeres.startJD = CeresElementsFinishJD;
			// Stays active 3650 days past the last ellipse date.
			ellipseCeres.finishJD = ceresElements.LastJD + 365 * 10;

			return new List<SolarOrbit>() { launch, splineSunA, splineVesta, ellipseVesta, splineSunB, splineCeres, ellipseCeres };
		}
	}
	public class ArtemisOrbitBuilder : OrbitBuilder {
		/// <summary>
		/// Builds an Earth launch, a drifting initial Earth orbit, the Earth ellipse set, an
		/// Earth-relative transfer spline and lunar ellipses.
		/// </summary>
		public override List<SolarOrbit> CreateOrbits (SolarObject obj, MissionData missionData, SolarObject parent) {
			BaseSolarObject earth = Objects.earth.baseObject;
			BaseSolarObject moon = Objects.moon.baseObject;

			IBodyMath earthMath = earth.orbits[0].bodyMath;
			IBodyMath moonMath = moon.orbits[0].bodyMath;

			// Launch ends 0.06 days (about 86 minutes) after launchJD. The mean-anomaly offset is
			// applied to the first Earth ellipse below.
			double finishLaunchJD = missionData.launchJD + 0.06;
			double meanAnomalyOffset = -18;
			// This one id keeps the same launch end but uses an offset of +48 instead of -18.
			if (obj.id == 200700403) {
				finishLaunchJD = missionData.launchJD + 0.06;
				meanAnomalyOffset = 48;
			}
			SplineBodyMath splineMath = new SplineBodyMath("MissionOrbits/" + obj.name);
			SolarOrbit spline = new SolarOrbit(obj.name + " spline", earth, SolarOrbit.OrbitType.Passing, splineMath, false);
			spline.startJD = splineMath.FirstJD;
			spline.finishJD = splineMath.LastJD;
			MultiEllipseBodyMath earthElements = new MultiEllipseBodyMath("MissionOrbits/" + obj.name + "EarthElements");
			// This segment runs from the end of the launch to the start of the transfer spline.
			SolarOrbit geo = new SolarOrbit(obj.name + " geo", earth, SolarOrbit.OrbitType.Orbiting, earthElements, IsRegular(earthElements.MaxEccentricity));
			geo.startJD = finishLaunchJD;
			geo.finishJD = splineMath.FirstJD;

			// The starting ellipse copies the first Earth ellipse with a shifted mean anomaly,
			// then slides back to the unshifted value.
			double earthEllipsesJD = earthElements.FirstJD;
			EllipticalOrbit baseOrbit = earthElements.FirstOrbit;
			EllipticalOrbit originalOrbit = new EllipticalOrbit(baseOrbit);
			originalOrbit.meanAnomalyAtEpoch += meanAnomalyOffset;
			DynamicEllipseBodyMath beforeEllipse = new DynamicEllipseBodyMath(originalOrbit, BodyMath.EclipticFrame);
			// Mean anomaly is blended linearly from the shifted value at finishLaunchJD to the
			// base value at earthEllipsesJD, and clamped outside that span. With offset -18, at
			// the midpoint it returns the base value minus 9.
			beforeEllipse.GetMeanAnomalyInEpoch = (double jd) => {
				double segment = MathEx.clamp01((jd - finishLaunchJD) / (earthEllipsesJD - finishLaunchJD));
				return originalOrbit.meanAnomalyAtEpoch * (1 - segment) + baseOrbit.meanAnomalyAtEpoch * segment;
			};
			SolarOrbit originalEllipse = new SolarOrbit(obj.name + " start", earth, SolarOrbit.OrbitType.Orbiting, beforeEllipse, IsRegular(originalOrbit.eccentricity));
			originalEllipse.startJD = finishLaunchJD;
			originalEllipse.finishJD = earthEllipsesJD;

			MultiEllipseBodyMath moonElements = new MultiEllipseBodyMath("MissionOrbits/" + obj.name + "MoonElements");
			SolarOrbit luna = new SolarOrbit(obj.name + " lunar", moon, SolarOrbit.OrbitType.Orbiting, moonElements, IsRegular(moonElements.MaxEccentricity));
			luna.startJD = splineMath.LastJD;
			// Kept active for at least 365 days beyond the current simulation time, even if the
			// element data ends sooner.
			luna.finishJD = Math.Max(moonElements.LastJD, TimeManager.Instance.NowJD + 365);

			// Ties the end of the transfer spline to the lunar elements at its last date, with 1
			// as the last argument.
			splineMath.FinishCorrection(moonElements, splineMath.LastJD, 1);

			// Launch goes from the site given by missionData to the drifting ellipse. It ends at
			// geo.startJD, which equals finishLaunchJD.
			LaunchBodyMath launchMath = new LaunchBodyMath(earth.orbits[0].bodyMath, beforeEllipse, missionData.launchJD, geo.startJD, LaunchLonLatAlt(missionData), 0.0);
			SolarOrbit launch = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launchMath, false);
			launch.startJD = missionData.launchJD;
			launch.finishJD = geo.startJD;

			// Chronological order: launch, drifting ellipse, Earth ellipses, transfer spline,
			// lunar orbit.
			return new List<SolarOrbit>() { launch, originalEllipse, geo, spline, luna };
		}
	}

	public class ApolloOrbitBuilder : OrbitBuilder {
		/// <summary>
		/// Added to the lunar-orbit inclination below to give the starting inclination of the lunar
		/// ellipse.
		/// </summary>
		public static double MoonInclination = 5.145;

		public ApolloOrbitBuilder() {
		}

		/// <summary>
		/// Per-mission timeline and lunar-orbit figures. The JD fields are absolute Julian dates,
		/// and the three Correction fields are day offsets added to their matching dates.
		/// </summary>
		public struct ApolloData
		{
			public double translunarJD;
			public double insertionJD;
			public double moonLandingJD;
			public double backLaunchJD;
			public double transearthJD;
			public double entryJD;
			public double finishJD;
			public double apocelene;
			public double pericelene;
			public double inclination;
			public double period;
			public double epochJD;
			public Vector3D earthLandingLonLatAlt;
			public double translunarJDCorrection;
			public double insertionJDCorrection;
			public double transearthJDCorrection;
		}

		/// <summary>
		/// Adds a time span to a Julian date. For example, 2 h 50 m 13.03 s is 10213.03 s, which is
		/// 10213.03/86400 ≈ 0.11821 days. Minutes above 59 simply add on, so 0 h 70 m equals 4200
		/// s.
		/// </summary>
		double hms(double from, int h, int m, double sec) {
			return from + (h * 60 * 60 + m * 60 + sec) / 86400;
		}

		public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent) {
			BaseSolarObject earth = Objects.earth.baseObject;
			BaseSolarObject moon = Objects.moon.baseObject;

			IBodyMath earthMath = earth.orbits[0].bodyMath;
			IBodyMath moonMath = moon.orbits[0].bodyMath;

			ApolloData ad = new ApolloData();

			// Passed as the last argument of the outbound ApolloTwoPointBodyMath. It stays 1
			// unless one of three ids lowers it.
			double FastFinish = 1;
			// Each branch fills the whole timeline for one object id. Most give times as elapsed
			// time from launchJD.
			if (obj.id == 196905903) {
				ad.translunarJD = hms(missionData.launchJD, 2, 50, 13.03);
				ad.insertionJD = hms(missionData.launchJD, 75, 49, 50.37);
				ad.moonLandingJD = hms(missionData.launchJD, 102, 45, 39.90);
				ad.backLaunchJD = hms(missionData.launchJD, 124, 22, 0.79);
				ad.transearthJD = hms(missionData.launchJD, 135, 23, 42.28);
				ad.entryJD = hms(missionData.launchJD, 195, 3, 5.7);
				ad.finishJD = hms(missionData.launchJD, 195, 18, 35);
				ad.earthLandingLonLatAlt = new Vector3D(-169.15, 13.32, 1);
				ad.apocelene = 111;
				ad.pericelene = 106;
				ad.inclination = 178.7;
				ad.period = 2.0 / 24;
				ad.epochJD = 2440850.40;
				ad.translunarJDCorrection = 0.003;
				ad.insertionJDCorrection = 0.03;
				ad.transearthJDCorrection = 0;
			}
			else if (obj.id == 196909903) {
				ad.translunarJD = hms(missionData.launchJD, 2, 53, 13.94);
				ad.insertionJD = hms(missionData.launchJD, 83, 25, 23.36);
				ad.moonLandingJD = hms(missionData.launchJD, 110, 32, 36.20);
				ad.backLaunchJD = hms(missionData.launchJD, 142, 03, 47.78);
				ad.transearthJD = hms(missionData.launchJD, 172, 27, 16.81);
				ad.entryJD = hms(missionData.launchJD, 244, 22, 19.09);
				ad.finishJD = hms(missionData.launchJD, 244, 36, 25);
				ad.earthLandingLonLatAlt = new Vector3D(-165.15, -15.78, 1);
				ad.apocelene = 111;
				ad.pericelene = 109;
				ad.inclination = 165.6;
				ad.period = 2.0 / 24;
				ad.epochJD = 2440546.25;
				ad.translunarJDCorrection = 0.005;
				ad.insertionJDCorrection = -0.007;
				ad.transearthJDCorrection = -0.02;
			}
			else if (obj.id == 197100803) {
				ad.translunarJD = hms(missionData.launchJD, 2, 34, 33.24);
				ad.insertionJD = hms(missionData.launchJD, 81, 56, 40.7);
				ad.moonLandingJD = hms(missionData.launchJD, 108, 15, 09.3);
				ad.backLaunchJD = hms(missionData.launchJD, 141, 45, 40.00);
				ad.transearthJD = hms(missionData.launchJD, 148, 36, 02.3);
				ad.entryJD = hms(missionData.launchJD, 215, 47, 45.3);
				ad.finishJD = hms(missionData.launchJD, 216, 01, 58.1);
				ad.earthLandingLonLatAlt = new Vector3D(-172.65, -27.02, 1);
				ad.apocelene = 114;
				ad.pericelene = 104;
				ad.inclination = 166.0;
				ad.period = 0.08222222222222222;
				ad.epochJD = 2440989.36;
				ad.translunarJDCorrection = 0.004;
				ad.insertionJDCorrection = -0.015;
				ad.transearthJDCorrection = 0.037;
			}
			else if (obj.id == 197106303) {
				ad.translunarJD = hms(missionData.launchJD, 2, 56, 03.61);
				ad.insertionJD = hms(missionData.launchJD, 78, 31, 46.7);
				ad.moonLandingJD = hms(missionData.launchJD, 104, 42, 29.3);
				ad.backLaunchJD = hms(missionData.launchJD, 171, 37, 23.2);
				ad.transearthJD = hms(missionData.launchJD, 223, 48, 45.84);
				ad.entryJD = hms(missionData.launchJD, 294, 58, 54.7);
				ad.finishJD = hms(missionData.launchJD, 295, 11, 53.0);
				ad.earthLandingLonLatAlt = new Vector3D(-158.13, 26.12, 1);
				ad.apocelene = 123;
				ad.pericelene = 103;
				ad.inclination = 151.28;
				ad.period = 2.0 / 24;
				ad.epochJD = 2441166.30;
				ad.translunarJDCorrection = 0.004;
				ad.insertionJDCorrection = -0.025;
				ad.transearthJDCorrection = 0.03;
			}
			else if (obj.id == 197203103) {
				ad.translunarJD = hms(missionData.launchJD, 2, 39, 28.42);
				ad.insertionJD = hms(missionData.launchJD, 74, 28, 27.87);
				ad.moonLandingJD = hms(missionData.launchJD, 104, 29, 35.00);
				ad.backLaunchJD = hms(missionData.launchJD, 175, 31, 47.9);
				ad.transearthJD = hms(missionData.launchJD, 200, 21, 33.07);
				ad.entryJD = hms(missionData.launchJD, 265, 37, 31.00);
				ad.finishJD = hms(missionData.launchJD, 265, 51, 05.00);
				ad.earthLandingLonLatAlt = new Vector3D(-156.22, -00.72, 1);
				ad.apocelene = 126;
				ad.pericelene = 96;
				ad.inclination = 169.3;
				ad.period = 1.98 / 24;
				ad.epochJD = 2441431.64;
				ad.translunarJDCorrection = 0.003;
				ad.insertionJDCorrection = 0.037;
				ad.transearthJDCorrection = 0.018;
			}
			else if (obj.id == 197209603) {
				ad.translunarJD = hms(missionData.launchJD, 3, 18, 37.64);
				ad.insertionJD = hms(missionData.launchJD, 86, 14, 22.6);
				ad.moonLandingJD = hms(missionData.launchJD, 110, 21, 58.0);
				ad.backLaunchJD = hms(missionData.launchJD, 185, 21, 37.00);
				ad.transearthJD = hms(missionData.launchJD, 234, 02, 09.18);
				ad.entryJD = hms(missionData.launchJD, 301, 38, 38.00);
				ad.finishJD = hms(missionData.launchJD, 301, 51, 59.00);
				ad.earthLandingLonLatAlt = new Vector3D(-166.11, -017.88, 1);
				ad.apocelene = 126;
				ad.pericelene = 96;
				ad.inclination = 159.9;
				ad.period = 1.98 / 24;
				ad.epochJD = 2441666.54;
				ad.translunarJDCorrection = 0.003;
				ad.insertionJDCorrection = -0.003;
				ad.transearthJDCorrection = -0.035;
			}
			else if (obj.id == 197007201) {
				// These branches use absolute Julian dates for later events, and transearth equals
				// the lunar launch date.
				ad.translunarJD = hms(missionData.launchJD, 0, 70, 0);
				ad.insertionJD = 2440846.609722222;
				ad.moonLandingJD = 2440849.720833333;
				ad.backLaunchJD = 2440850.8215277777;
				ad.transearthJD = ad.backLaunchJD;
				ad.entryJD = 2440853.840277778;
				ad.finishJD = 2440853.851388889;
				ad.earthLandingLonLatAlt = new Vector3D(68, 47, 1);
				ad.apocelene = 111;
				ad.pericelene = 111;
				ad.inclination = 70.0;
				ad.period = 0.08263888888888889;
				ad.epochJD = 2440846.50;
				ad.translunarJDCorrection = 0.009;
				ad.insertionJDCorrection = 0.04;
				ad.transearthJDCorrection = 0.014;
				FastFinish = 0.6;
			}
			else if (obj.id == 197200701) {
				ad.translunarJD = missionData.launchJD;
				ad.insertionJD = 2441365.50;
				ad.moonLandingJD = 2441369.304861111;
				ad.backLaunchJD = 2441370.456944444;
				ad.transearthJD = ad.backLaunchJD;
				ad.finishJD = 2441373.304861111;
				ad.earthLandingLonLatAlt = new Vector3D(67, 48, 1);
				ad.apocelene = 100;
				ad.pericelene = 100;
				ad.inclination = 65.0;
				ad.period = 0.08263888888888889;
				ad.epochJD = 2441365.50;
				ad.translunarJDCorrection = 0.055;
				ad.insertionJDCorrection = -0.017;
				ad.transearthJDCorrection = 0.014;
				// Entry is placed 15 minutes (15/24/60 ≈ 0.0104 days) before the finish.
				ad.entryJD = ad.finishJD - 15.0 / 24 / 60;
				FastFinish = 0.7;
			}
			else if (obj.id == 197608101) {
				ad.translunarJD = missionData.launchJD;
				ad.insertionJD = 2443004.4659722224;
				ad.moonLandingJD = 2443008.775;
				ad.backLaunchJD = 2443009.7256944445;
				ad.transearthJD = ad.backLaunchJD;
				ad.finishJD = 2443013.246527778;
				ad.earthLandingLonLatAlt = new Vector3D(75, 60, 1);
				ad.apocelene = 115;
				ad.pericelene = 115;
				ad.inclination = 120.0;
				ad.period = 0.08263888888888889;
				ad.epochJD = 2443004.50;
				ad.translunarJDCorrection = 0.058;
				ad.insertionJDCorrection = 0.012;
				ad.transearthJDCorrection = 0.014;
				ad.entryJD = ad.finishJD - 15.0 / 24 / 60;
				FastFinish = 0.8;
			}
			else {
				// Any id not listed above stops the build here, so no segments are created.
				throw new InvalidOperationException("Unknown Apollo Lander");
			}

			// Only these three dates get corrections; moonLanding, backLaunch, entry and finish
			// are used as given.
			double translunarJD = ad.translunarJD + ad.translunarJDCorrection;
			double transearthJD = ad.transearthJD + ad.transearthJDCorrection;
			double insertionJD = ad.insertionJD + ad.insertionJDCorrection;

			// Orbit phase before landing and after lunar launch is capped at three periods. With a
			// period of 2/24 days, the landing descent starts at most 0.25 days before
			// moonLandingJD, and never before insertion.
			double finishDockOrbitJD = Math.Max(insertionJD, ad.moonLandingJD - 3 * ad.period);
			double leavingLunarOrbitJD = Math.Min(transearthJD, ad.backLaunchJD + 3 * ad.period);

			// Scales moon.Radius by 6371 so it can be added to the apocelene and pericelene
			// altitudes below.
			double normMoonRadius = moon.Radius * 6371;

			double apocelene = ad.apocelene + normMoonRadius;
			// Eccentricity comes from 2/(rp/ra+1)-1, which equals (ra-rp)/(ra+rp). For ra=300 and
			// rp=100, 2/(4/3)-1 = 0.5.
			double pericelene = ad.pericelene + normMoonRadius;

			// compute eccentricity
			double eccentricity = 2 / (pericelene / apocelene + 1) - 1;

			// Adds 180 for inclinations strictly between 90 and 270. For example, 178.7 gives
			// 5.145+180 = 185.145, while 70.0 gives 5.145.
			double startInclination = MoonInclination + (ad.inclination > 90 && ad.inclination < 270 ? 180 : 0);

			// A launch site id of 1 gets 56.1; every other site gets 0.
			double latitudeByLandingSite = missionData.launchSiteID == 1 ? 56.1 : 0;
			// Earth launch from the mission's site, running until the corrected translunar date,
			// with no target orbit math (null).
			LaunchBodyMath launchMath = new LaunchBodyMath(earth.orbits[0].bodyMath, null,
				missionData.launchJD, translunarJD,
				LaunchLonLatAlt(missionData), latitudeByLandingSite);
			launchMath.SetAxisCorrection(moonMath);
			SolarOrbit launch = new SolarOrbit(obj.name + " launch1", earth, SolarOrbit.OrbitType.Orbiting, launchMath, false);
			launch.startJD = missionData.launchJD;
			launch.finishJD = translunarJD;

			DynamicEllipseBodyMath ellipseMath1 = new DynamicEllipseBodyMath(new EllipticalOrbit(pericelene, eccentricity, startInclination, 0, 0, 0, ad.period, ad.epochJD), BodyMath.EclipticFrame);
			// Inclination moves smoothly from startInclination to ad.inclination over one period
			// after insertion, and back over one period before transearth. r=0 maps to 0 through
			// cos(-π), and r=1 maps to 1. Half a period in, r=0.5 gives exactly the midpoint.
			ellipseMath1.GetInclination = (jd) => {
				var r = MathEx.clamp01(Math.Min(jd - insertionJD, transearthJD - jd) / ad.period);
				r = Math.Cos((r - 1) * Math.PI) * 0.5 + 0.5;
				return ad.inclination * r + startInclination * (1 - r);
			};
			SolarOrbit ellipse1 = new SolarOrbit(obj.name + " seleno1", moon, SolarOrbit.OrbitType.Orbiting, ellipseMath1, IsRegular(eccentricity));
			ellipse1.startJD = insertionJD;
			ellipse1.finishJD = finishDockOrbitJD;

			// Surface segment on the parent body, from touchdown until lunar launch.
			SolarOrbit stationary = CreateStationary(missionData, parent);
			stationary.startJD = ad.moonLandingJD;
			stationary.finishJD = ad.backLaunchJD;

			// Descent from the lunar ellipse to the stationary surface point, between
			// finishDockOrbitJD and touchdown.
			LandingBodyMath lunarLanderMath = new LandingBodyMath(moon.orbits[0].bodyMath, ellipseMath1, stationary.bodyMath, finishDockOrbitJD, ad.moonLandingJD);
			SolarOrbit lunarLanderLanding = new SolarOrbit(obj.name + " landing1", moon, SolarOrbit.OrbitType.Orbiting, lunarLanderMath, false);
			lunarLanderLanding.startJD = finishDockOrbitJD;
			lunarLanderLanding.finishJD = ad.moonLandingJD;

			// Outbound route from the end of the Earth launch to the lunar ellipse, between the
			// corrected translunar and insertion dates.
			ApolloTwoPointBodyMath lunarLanderOrbit = new ApolloTwoPointBodyMath(earth.orbits[0].bodyMath, launchMath, ellipseMath1, translunarJD, insertionJD, FastFinish);
			SolarOrbit lunarLanderRoute = new SolarOrbit(obj.name + " spline1", earth, SolarOrbit.OrbitType.Passing, lunarLanderOrbit, false);
			lunarLanderRoute.startJD = translunarJD;
			lunarLanderRoute.finishJD = insertionJD;

			// Points opposite the Moon's position at entry; used for the final approach to Earth.
			Vector3D landDir = -moonMath.GetPosition(ad.entryJD).normalized;
			// These three ids end with a direct lunar ascent and return to the landing point. They
			// return early without seleno2 or an Earth landing segment.
			if (obj.id == 197007201 || obj.id == 197200701 || obj.id == 197608101) {

				Vector3D initialPos, initialSpeed;
				TwoPointSplineBodyMath.SetStartXS(earth.orbits[0].bodyMath, moonMath, ad.backLaunchJD, out initialPos, out initialSpeed);
				Vector3D moonRelative = stationary.bodyMath.GetPosition(ad.backLaunchJD);
				// Surface direction of the Earth landing site, rotated to the finish date and
				// scaled by MagicStationaryLift.
				Vector3D stationaryXZ = MathEx.LonLatDegToDecart(ad.earthLandingLonLatAlt.x, ad.earthLandingLonLatAlt.y);
				QuaternionD rotation = LaunchBodyMath.LocalRotation(earth.orbits[0].bodyMath, ad.finishJD);
				Vector3D stationaryMagicSpeed = rotation * stationaryXZ * MagicStationaryLift;

				// The lunar ascent lasts 0.1 days and is pushed outward along the surface
				// position, up to ten times its length.
				double finishLauchRouteJD = ad.backLaunchJD + 0.1;
				TwoPointSplineBodyMath launchRoute1xx = new TwoPointSplineBodyMath(moonMath, moonRelative,
					moonRelative, moonRelative * 1.5,
					moonRelative * 10,
					ad.backLaunchJD, finishLauchRouteJD);
				SolarOrbit launch1xx = new SolarOrbit(obj.name + " launch2", moon, SolarOrbit.OrbitType.Passing, launchRoute1xx, false);
				launch1xx.startJD = ad.backLaunchJD;
				launch1xx.finishJD = finishLauchRouteJD;

				// Return route from the end of the ascent to the finish date. Its valid range is
				// capped at ad.finishJD right after.
				ApolloTwoPointBodyMath launchRouteEarthxx = new ApolloTwoPointBodyMath(earth.orbits[0].bodyMath, launchRoute1xx, stationaryMagicSpeed, landDir * 10 - stationaryMagicSpeed * 5, finishLauchRouteJD, ad.finishJD, 1.0);
				SolarOrbit launchEarthxx = new SolarOrbit(obj.name + " spline2", earth, SolarOrbit.OrbitType.Passing, launchRouteEarthxx, false);
				launchEarthxx.startJD = finishLauchRouteJD;
				launchEarthxx.finishJD = ad.finishJD;

				launchRouteEarthxx.MaxValidDate = ad.finishJD;

				return new List<SolarOrbit>() { launch, lunarLanderRoute, ellipse1, lunarLanderLanding, stationary, launch1xx, launchEarthxx };
			}

			// Second lunar-orbit segment built from ellipse1, covering departure from the lunar
			// launch until transearth.
			SolarOrbit ellipse2 = new SolarOrbit(obj.name + " seleno2", ellipse1);
			ellipse2.startJD = leavingLunarOrbitJD;
			ellipse2.finishJD = transearthJD;

			// Lunar ascent from the stationary point back to the shared lunar ellipse, ending at
			// leavingLunarOrbitJD.
			LaunchBodyMath launchMath1 = new LaunchBodyMath(moonMath, stationary.bodyMath, ellipseMath1, ad.backLaunchJD, leavingLunarOrbitJD);
			SolarOrbit launch1 = new SolarOrbit(obj.name + " launch2", moon, SolarOrbit.OrbitType.Orbiting, launchMath1, false);
			launch1.startJD = ad.backLaunchJD;
			launch1.finishJD = leavingLunarOrbitJD;

			// Earth descent from entry to finish, toward the landing site along landDir.
			LandingBodyMath lunarLanderMathEarth = new LandingBodyMath(earth.orbits[0].bodyMath, ad.earthLandingLonLatAlt, landDir, ad.entryJD, ad.finishJD);
			SolarOrbit lunarLanderLandingEarth = new SolarOrbit(obj.name + " landing2", earth, SolarOrbit.OrbitType.Orbiting, lunarLanderMathEarth, false);
			lunarLanderLandingEarth.startJD = ad.entryJD;
			lunarLanderLandingEarth.finishJD = ad.finishJD;

			// Return route from the lunar ellipse at transearth to the start of the Earth descent
			// at entry.
			ApolloTwoPointBodyMath lunarLanderOrbit2 = new ApolloTwoPointBodyMath(earth.orbits[0].bodyMath, ellipseMath1, lunarLanderMathEarth, transearthJD, ad.entryJD, 1.0);
			SolarOrbit lunarLanderRoute2 = new SolarOrbit(obj.name + " spline2", earth, SolarOrbit.OrbitType.Passing, lunarLanderOrbit2, false);
			lunarLanderRoute2.startJD = transearthJD;
			lunarLanderRoute2.finishJD = ad.entryJD;

			// Nine segments in chronological order, from the Earth launch to the Earth landing.
			return new List<SolarOrbit>() { launch, lunarLanderRoute, ellipse1, lunarLanderLanding, stationary, launch1, ellipse2, lunarLanderRoute2, lunarLanderLandingEarth };
		}

	}
}
