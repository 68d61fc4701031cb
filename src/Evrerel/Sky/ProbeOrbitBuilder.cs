/*
 * Builds the descent of a probe released by a carrier craft, for five mission ids. Each id picks
 * the carrier and two times, both counted back from stopJD by a descent length in days: touchdown,
 * and the start of the drop. For example, 110d / 1440 is about 0.076 days. One id uses a single
 * two-point spline from the carrier's orbit to the surface point. The others chain a Bezier from
 * the carrier to the drop start and a LandingBodyMath down to the surface. Every path ends in a
 * stationary segment that runs from touchdown to stopJD.
 */
using System;
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class ProbeOrbitBuilder : OrbitBuilder
    {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            BaseSolarObject planet = parent.baseObject;
            IBodyMath planetBodyMath = planet.orbits[0].bodyMath;

            BaseSolarObject connectedWithObject;
            // startForOrbitWithObjectJD is touchdown, where the stationary segment begins;
            // startForDropOrbitJD is where the descent segment begins.
            double startForOrbitWithObjectJD, startForDropOrbitJD;
            if (obj.id == 197006002)  // Venera 7
            {
                connectedWithObject = Objects.Instance.MissionByName("Venera 7").baseObject;
                startForOrbitWithObjectJD = missionData.stopJD - 1370d / 86400;
                // For this id the descent starts at launch, so one spline covers release to
                // touchdown (1370d / 86400 is about 0.016 days).
                startForDropOrbitJD = missionData.launchJD;
            }
            else if (obj.id == 197808603)  // Venera 12
            {
                connectedWithObject = Objects.Instance.MissionByName("Venera 12").baseObject;
                startForOrbitWithObjectJD = missionData.stopJD - 110d / 1440;
                startForDropOrbitJD = startForOrbitWithObjectJD - 0.04;
            }
            else if (obj.id == 198110604)  // Venera 13
            {
                connectedWithObject = Objects.Instance.MissionByName("Venera 13").baseObject;
                startForOrbitWithObjectJD = missionData.stopJD - 127d / 1440;
                startForDropOrbitJD = startForOrbitWithObjectJD - 0.04;
            }
            else if (obj.id == 198111004)  // Venera 14
            {
                connectedWithObject = Objects.Instance.MissionByName("Venera 14").baseObject;
                startForOrbitWithObjectJD = missionData.stopJD - 57d / 1440;
                startForDropOrbitJD = startForOrbitWithObjectJD - 0.04;
            }
            else if (obj.id == 197104903)  // Mars 3
            {
                // The carrier is looked up by mission id rather than by name.
                connectedWithObject = Objects.Instance.FindMissionById(197104901).baseObject;
                startForOrbitWithObjectJD = missionData.stopJD - 2d / 1440;
                startForDropOrbitJD = startForOrbitWithObjectJD - 0.06;
            }
            else
            {
                throw new InvalidOperationException("Unknown Probe");
            }

            SolarOrbit stationaryOrbit = CreateStationary(missionData, parent);
            stationaryOrbit.startJD = startForOrbitWithObjectJD;
            stationaryOrbit.finishJD = missionData.stopJD;

            // This id returns early with a two-segment list and no Bezier.
            if (obj.id == 197006002)  // Venera 7
            {
                Vector3D landingStart = stationaryOrbit.bodyMath.GetPosition(startForOrbitWithObjectJD);
                // The end correction has length 5 along the negated site position, with the
                // carrier's orbit at drop start as the spline's starting trajectory.
                Vector3D landingStartCorrection = -landingStart.normalized * 5;

                BaseBodyMath landingMath = new TwoPointSplineBodyMath(planetBodyMath, connectedWithObject.OrbitByJD(startForDropOrbitJD).bodyMath,
                  landingStart, landingStartCorrection, startForDropOrbitJD, startForOrbitWithObjectJD);
                SolarOrbit landingOrbit = new SolarOrbit(obj.name + " landing", planet,
                  SolarOrbit.OrbitType.Orbiting, landingMath);
                landingOrbit.startJD = startForDropOrbitJD;
                landingOrbit.finishJD = startForOrbitWithObjectJD;
                // The cap matches finishJD, so the spline's validity ends where the stationary
                // segment starts.
                landingMath.MaxValidDate = startForOrbitWithObjectJD;

                return new List<SolarOrbit> { landingOrbit, stationaryOrbit };
            }

            // spline0Point comes from the carrier's position at launch passed through the planet's
            // GetPosition.
            Vector3D spline0Point = planet.GetPosition(missionData.launchJD,
                    connectedWithObject.GetPosition(missionData.launchJD, Vector3D.zero));

            // Descends onto the stationary coordinates between drop start and touchdown.
            BaseBodyMath dropMath = new LandingBodyMath(planetBodyMath, StationaryLonLatAlt(missionData, parent), spline0Point, startForDropOrbitJD, startForOrbitWithObjectJD);
            SolarOrbit dropOrbit = new SolarOrbit(obj.name + " landing", planet, SolarOrbit.OrbitType.Orbiting, dropMath);

            dropOrbit.startJD = startForDropOrbitJD;
            dropOrbit.finishJD = startForOrbitWithObjectJD;

            // The Bezier joins the carrier's orbit at launch to dropMath at startForDropOrbitJD,
            // with 0.5 and 0.5 as its last two arguments.
            BezierBodyMath toPlanetMath = new BezierBodyMath(planetBodyMath, connectedWithObject.OrbitByJD(missionData.launchJD).bodyMath,
                dropMath, missionData.launchJD, startForDropOrbitJD, 0.5, 0.5);
            SolarOrbit toPlanetOrbit = new SolarOrbit(obj.name + " drop", planet, SolarOrbit.OrbitType.Passing, toPlanetMath);
            // Bounds the Bezier's validity from below at launch, the start of its segment.
            toPlanetMath.MinValidDate = missionData.launchJD;
            toPlanetOrbit.startJD = missionData.launchJD;
            toPlanetOrbit.finishJD = startForDropOrbitJD;

            return new List<SolarOrbit> { toPlanetOrbit, dropOrbit, stationaryOrbit };
        }
    }
}
