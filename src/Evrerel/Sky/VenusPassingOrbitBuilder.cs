/*
 * Builds a launch and a heliocentric transfer toward the parent body for one of five recognised
 * cases, and throws for others. Each case sets the transfer start and the finish date, and some
 * also set the launch latitude or the end offset. One case fits a two-point circle and the rest
 * fit two-point ellipses. The last case adds two follow-on legs that keep the object moving after
 * the encounter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Evrerel.MathLib;

using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	public class VenusPassingOrbitBuilder : OrbitBuilder
	{
		public VenusPassingOrbitBuilder()
		{
		}

		public override List<SolarOrbit> CreateOrbits(SolarObject obj,
			MissionData missionData, SolarObject parent)
		{
			BaseSolarObject parentObj = Objects.earth.baseObject;
			BaseSolarObject sun = Objects.sun.baseObject;
			BaseSolarObject target = parent.baseObject;

			IBodyMath sunMath = sun.orbits[0].bodyMath;
			IBodyMath targetMath = target.orbits[0].bodyMath;

			double transfusJD;
			double finishJD;

			// Default distance by which the transfer's end point is pushed out from the Sun; some
			// cases override it.
			double diveOriginOffset = 5.336681839585622;

			double launchingLat = (missionData.launchSiteID == 1) ? 56.10 : 0.0;

			if (missionData.id == 197006001)
			{
				transfusJD = missionData.launchJD + 0.041;
				finishJD = missionData.stopJD;

				diveOriginOffset = 1.1;
			}
			else if (obj.id == 197808601)
			{
				finishJD = 2443863.72222222;
				transfusJD = missionData.launchJD + 0.049;
				launchingLat = 51.5;
			}
			else if (obj.id == 198110601)
			{
				finishJD = 2445029.75277778;
				transfusJD = missionData.launchJD + 0.038;
			}
			else if (obj.id == 198111001)
			{
				finishJD = 2445033.83136574;
				transfusJD = missionData.launchJD + 0.039;
			}
			else if (obj.id == 201002005)
			{
				finishJD = 2455538.5;
				transfusJD = missionData.launchJD + 0.043;
				diveOriginOffset = 12.556898446083817;
			}
			else
			{
				throw new InvalidOperationException("Unknown Venus Passing");
			}

			LaunchBodyMath launchMath = new LaunchBodyMath(parentObj.orbits[0].bodyMath,
				null, missionData.launchJD, transfusJD, LaunchLonLatAlt(missionData),
				launchingLat);
			launchMath.SetAxisCorrection(targetMath);
			SolarOrbit launchOrbit = new SolarOrbit(obj.name + " launch", parentObj,
				SolarOrbit.OrbitType.Orbiting, launchMath, false);
			launchOrbit.startJD = missionData.launchJD;
			launchOrbit.finishJD = transfusJD;

			BaseBodyMath orbit;
			Vector3D tStart, tEnd;

			if (obj.id == 197006001)
			{
				Vector3D tOrigin;
				TwoPointSplineBodyMath.SetStartXS(sunMath, launchMath, transfusJD,
					out tStart, out tOrigin);

				Vector3D eOrigin;
				TwoPointSplineBodyMath.SetFinishXS(sunMath, targetMath, finishJD,
					out tEnd, out eOrigin);

				// Lengthens the end vector by diveOriginOffset, here 1.1, and scales the end
				// origin to 95%.
				tEnd *= 1.0 + diveOriginOffset / tEnd.magnitude;
				eOrigin *= 0.95;

				orbit = new TwoPointCircleBodyMath(tStart, tEnd, tOrigin, eOrigin, transfusJD, finishJD);
			}
			else
			{
				tStart = launchMath.Cache.GetRealPositionFromCache(transfusJD);
				// Starts from the launch math's cached position at the transfer start and aims at
				// the target's heliocentric position at the finish date.
				tEnd = target.GetHeliocentricEclipticPosition(finishJD, false);

				tEnd *= 1.0 + diveOriginOffset / tEnd.magnitude;

				if (obj.id == 201002005)
				{
					orbit = new TwoPointEllipseBodyMath(tStart, tEnd, transfusJD, finishJD);
				}
				else
				{
					// The same ellipse type as the 201002005 case, but the end point and its date
					// are passed first.
					orbit = new TwoPointEllipseBodyMath(tEnd, tStart, finishJD, transfusJD);
				}
			}

			SolarOrbit orbitOrbit = new SolarOrbit(obj.name + " transvenus", sun,
				SolarOrbit.OrbitType.Passing, orbit, false);
			orbitOrbit.startJD = transfusJD;

			if (obj.id == 201002005)
			{
				double transDuration = finishJD - transfusJD;
				// Worked example: with a 200-day transfer, after1 ends 200 days after the
				// encounter, and after2's math is anchored 400 days after it.
				double finish2JD = finishJD + transDuration;
				BaseBodyMath afterMath = new TwoPointEllipseBodyMath(tStart * 0.9,
					tEnd, finish2JD, finishJD);

				SolarOrbit afterOrbit = new SolarOrbit(obj.name + " after1", sun,
					SolarOrbit.OrbitType.Passing, afterMath, false);
				afterOrbit.startJD = finishJD;
				afterOrbit.finishJD = finish2JD;

				orbitOrbit.finishJD = finishJD;

				double finish3JD = finish2JD + transDuration;

				BaseBodyMath afterMath2 = new TwoPointEllipseBodyMath(tStart * 0.9,
					tEnd * 1.1, finish2JD, finish3JD);

				SolarOrbit afterOrbit2 = new SolarOrbit(obj.name + " after2", sun,
					SolarOrbit.OrbitType.Passing, afterMath2, false);
				afterOrbit2.startJD = finish2JD;
				// after2 stays valid until 365 days past the current simulated date, not until
				// finish3JD.
				afterOrbit2.finishJD = TimeManager.Instance.NowJD + 365.0;

				return new List<SolarOrbit>() { launchOrbit, orbitOrbit, afterOrbit, afterOrbit2 };

			}
			else
			{
				return new List<SolarOrbit>() { launchOrbit, orbitOrbit };
			}
		}
	}
}
