/*
 * Builds a near-Earth orbit for one of several recognised satellites from hard-coded elements
 * chosen by object id, and throws for any other id. Each branch fills the shared element variables
 * and may attach delegates that vary elements over time. Those feed one dynamic ellipse, which the
 * launch stage climbs into after a short delay. One branch also defines a second ellipse; then the
 * first ellipse is cut short and a merge stage bridges the two, giving four stages instead of two.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Evrerel.MathLib;

using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	public class SputnikOrbitBuilder : OrbitBuilder
	{
		public SputnikOrbitBuilder()
		{
		}

		public override List<SolarOrbit> CreateOrbits(SolarObject obj,
			MissionData missionData, SolarObject parent)
		{
			BaseSolarObject parentObj = Objects.earth.baseObject;
			IBodyMath startMath = parentObj.orbits[0].bodyMath;

			DynamicEllipseBodyMath finishDynamic = null;

			DynamicEllipseBodyMath.GetEccentricityDelegate eccentricityFunc = null;
			DynamicEllipseBodyMath.GetAscendingNodeDelegate ascNodeFunc = null;
			DynamicEllipseBodyMath.GetMeanAnomalyInEpochDelegate meanAnomalyFunc = null;
			DynamicEllipseBodyMath.GetPericenterDelegate periFunc = null;

			// Every branch must assign all of these before the common code below; the final else
			// throws instead.
			double period, eccentricity, ascendingNode, argOfPeriapsis, inclination, meanAnomaly, pericenter;
			
			double launchStartJD = missionData.launchJD;
			double launchFinishJD = missionData.stopJD;
			// The launch stage lasts 0.007 days, and the dynamic orbit starts where it ends.
			double geoStartJD = missionData.launchJD + 0.007;
			double orbitFinishJD = launchFinishJD;

			if (obj.id == 195700102)
			{
				pericenter = 6586.0;
				eccentricity = 0.05201;
				inclination = 65.1;

				// Periods are fractions of a day; other branches give them the same way or derive
				// them from Kepler's third law.
				period = 96.2 / 1440.0;
				ascendingNode = -20.0;
				argOfPeriapsis = 45.0;
				meanAnomaly = 5.0;
			}
			else if (obj.id == 195800101)
			{
				pericenter = 6729.0;
				eccentricity = 0.14;
				inclination = 33.24;

				period = 114.8 / 1440.0;
				ascendingNode = 51.0;
				argOfPeriapsis = 90.0;
				meanAnomaly = -25.0;
			}
			else if (obj.id == 198601701)
			{
				pericenter = 6549.0;
				double apocenter = 6690.0;
				// Eccentricity comes from the two apsis distances: (6690 - 6549) / (6690 + 6549) =
				// 141 / 13239, about 0.0107.
				eccentricity = (apocenter - pericenter) / (apocenter + pericenter);
				inclination = 51.6;

				period = 89.2 / 1440.0;
				ascendingNode = 120.0;
				argOfPeriapsis = 45.0;
				meanAnomaly = 20.0;

				// These lambdas capture the local variables, not their current values, so any
				// later assignment to them changes what they return.
				eccentricityFunc = (jd) =>
				{
					// Keeps the full eccentricity until one period before stopJD, then falls
					// linearly to 0 at stopJD; clamping keeps earlier dates at t = 1 and later
					// ones at 0.
					double t = MathEx.clamp01((missionData.stopJD - jd) / period);
					return eccentricity * t;
				};

				ascNodeFunc = (jd) =>
				{
					// Linear blend over the whole mission: 120 at launchJD and 250 at stopJD, with
					// no clamping outside that range.
					double t = (jd - missionData.launchJD) / (missionData.stopJD - missionData.launchJD);
					return ascendingNode * (1.0 - t) + 250.0 * t;
				};

				meanAnomalyFunc = (jd) =>
				{
					double t = (jd - missionData.launchJD) / (missionData.stopJD - missionData.launchJD);
					return meanAnomaly * (1.0 - t) + 90.0 * t;
				};

				periFunc = (jd) =>
				{
					// Sine easing over the last sixth of a period before stopJD moves the
					// pericenter from 6549 toward 6421. A twelfth of a period before stopJD, t =
					// sin(π/4) ≈ 0.707, which gives about 6511.5.
					double t = Math.Sin(Math.PI / 2.0 * MathEx.clamp01((missionData.stopJD - jd) * 6.0 / period));
					double earthR = 6421.0;
					return pericenter * t + earthR * (1.0 - t);
				};
			}
			else if (obj.id == 199703701)
			{
				pericenter = 7156.5;
				double apocenter = 7161.3;
				eccentricity = (apocenter - pericenter) / (apocenter + pericenter);
				inclination = 98.5;

				period = 1.675 / 24.0;
				ascendingNode = 140.0;
				argOfPeriapsis = 0.0;
				meanAnomaly = 40.0;
			}
			else if (obj.id == 200900301)
			{
				pericenter = 6900.0;
				eccentricity = 0.0;
				inclination = 82.44;

				period = 95.39 / 1440.0;
				ascendingNode = -2.0;
				argOfPeriapsis = 0.0;
				meanAnomaly = 65.0;
			}
			else if (obj.id == 201006204)
			{
				pericenter = 6994;
				double apocenter = 7025.0;
				eccentricity = (apocenter - pericenter) / (apocenter + pericenter);
				inclination = 71.9761;

				period = 97.45 / 1440.0;
				ascendingNode = -100.0;
				argOfPeriapsis = 0.0;
				meanAnomaly = 60.0;
			}
			else if (obj.id == 201105301)
			{
				double finishEpochJD = 2458210.171585648;
				double finishPericenter = 6515.0;
				double finishApocenter = 6523.0;
				// This branch builds a second, later ellipse (finishDynamic) first; its existence
				// is what adds the merge and finish stages further down.
				double finishEccentricity = (finishApocenter - finishPericenter) / (finishApocenter + finishPericenter);
				inclination = 42.7393;

				double a = (finishPericenter + finishApocenter) / 2;
				// Kepler's third law on the mean of the two apsis distances, divided by 86400 so
				// the result is in days like the other periods.
				double finishPeriod = 2.0 * Math.PI * Math.Sqrt(a * a * a / 398600.4) / 86400.0;
				double argOfPericenter = 196.1141;
				double finishMeanAnomaly = 335.0657;
				double finishAscNode = 25.0237;

				double startFinishJD = 2458196.0;
				double startFinishPericenter = 6591.0;

				Astronomy.Planets.Celestia.EllipticalOrbit finishEllipticalOrbit = new Astronomy.Planets.Celestia.EllipticalOrbit(finishPericenter,
					finishEccentricity, inclination, finishAscNode, argOfPericenter, finishMeanAnomaly,
					finishPeriod, finishEpochJD, false);

				finishDynamic = new DynamicEllipseBodyMath(finishEllipticalOrbit,
					BodyMath.EquatorFrame);
				finishDynamic.MinValidDate = startFinishJD;
				finishDynamic.MaxValidDate = launchFinishJD;

				finishDynamic.GetPericenter = (jd) =>
				{
					// Cosine blend: at startFinishJD, t = 1 and the pericenter is 6591; at
					// finishEpochJD, t = 0 and it is 6515.
					double t = Math.Cos(Math.PI / 2.0 * (jd - startFinishJD) / (finishEpochJD - startFinishJD));
					return startFinishPericenter * t + finishPericenter * (1.0 - t);
				};

				pericenter = 6706.0;
				double apocenter = 6746.0;

				eccentricity = (apocenter - pericenter) / (apocenter + pericenter);
				a = (pericenter + apocenter) / 2;
				period = 2.0 * Math.PI * Math.Sqrt(a * a * a / 398600.4) / 86400.0;
				ascendingNode = 235.0;
				argOfPeriapsis = 0.0;
				meanAnomaly = 75.0;

				// For this object the first ellipse stops at this date instead of stopJD, and the
				// merge stage covers the gap up to the second ellipse's MinValidDate.
				orbitFinishJD = 2457704.0;
				double topPericenter = 6731;

				periFunc = (jd) =>
				{
					// Linear from 6706 at launch to 6731 at orbitFinishJD.
					double t = (jd - missionData.launchJD) / (orbitFinishJD - missionData.launchJD);
					return pericenter * (1.0 - t) + topPericenter * t;
				};
			}
			else
			{
				throw new InvalidOperationException("Unknown Sputnik");
			}

			Astronomy.Planets.Celestia.EllipticalOrbit startEllipticalOrbit = new Astronomy.Planets.Celestia.EllipticalOrbit(pericenter,
				eccentricity, inclination, ascendingNode, argOfPeriapsis, meanAnomaly,
				period, launchStartJD, false);
			
			DynamicEllipseBodyMath geoMath = new DynamicEllipseBodyMath(startEllipticalOrbit,
				BodyMath.EquatorFrame);
			geoMath.GetEccentricity = eccentricityFunc;
			geoMath.GetAscendingNode = ascNodeFunc;
			geoMath.GetMeanAnomalyInEpoch = meanAnomalyFunc;
			geoMath.GetPericenter = periFunc;
			geoMath.MaxValidDate = launchFinishJD;

			SolarOrbit geoOrbit = new SolarOrbit(obj.name + " geo", parentObj,
				SolarOrbit.OrbitType.Orbiting, geoMath, IsRegular(eccentricity));
			geoOrbit.startJD = geoStartJD;
			geoOrbit.finishJD = launchFinishJD;

			// Runs from Earth's own motion at launchJD into geoMath at geoStartJD, using the
			// launch site and the chosen inclination.
			LaunchBodyMath startMathLaunch = new LaunchBodyMath(startMath, geoMath, missionData.launchJD,
				geoStartJD, LaunchLonLatAlt(missionData), inclination);
			SolarOrbit startOrbit = new SolarOrbit(obj.name + " launch", parentObj,
				SolarOrbit.OrbitType.Orbiting, startMathLaunch, false);
			startOrbit.startJD = launchStartJD;
			startOrbit.finishJD = geoStartJD;
			
			// Only the branch that built finishDynamic gets past this point.
			if (finishDynamic == null)
			{
				return new List<SolarOrbit>() { startOrbit, geoOrbit };
			}
			geoOrbit.finishJD = orbitFinishJD;

			// second geoorbit
			SolarOrbit finishOrbit = new SolarOrbit(obj.name + " finish", parentObj,
				SolarOrbit.OrbitType.Orbiting, finishDynamic, IsRegular(eccentricity));
			finishOrbit.startJD = finishDynamic.MinValidDate;
			finishOrbit.finishJD = launchFinishJD;

			// merge
			MergeEllipseBodyMath mergeMath = new MergeEllipseBodyMath(startMath, geoMath, finishDynamic,
				orbitFinishJD, finishDynamic.MinValidDate);

			SolarOrbit mergeOrbit = new SolarOrbit(obj.name + " merge",
				parentObj, SolarOrbit.OrbitType.Orbiting, mergeMath, geoOrbit.regularOrbit);
			mergeOrbit.startJD = orbitFinishJD;
			mergeOrbit.finishJD = finishDynamic.MinValidDate;

			return new List<SolarOrbit>() { startOrbit, geoOrbit, mergeOrbit, finishOrbit };
		}
	}
}
