/*
 * Builds a single Earth-centred orbit for id 0, in the equator frame. The orbit begins one period
 * after launch. Over the following day the pericenter moves linearly from 6562.13 to 6586 and the
 * eccentricity from 0 to the mission value; both then stay fixed until stopJD, where the math's
 * validity ends.
 */
using System;
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class SantaOrbitBuilder : OrbitBuilder
    {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            BaseSolarObject earth = Objects.earth.baseObject;

            // Eccentricity, inclination and period come from mission data; node 279, zero argument
            // of pericenter, zero mean anomaly and the epoch are fixed.
            double pericenter, eccentricity, inclination, period, jdFinish, o, w, meganAnomaly, elementsEpoch;
            if (obj.id == 0)
            {
                pericenter = 6586;
                eccentricity = missionData.OrbitData.Eccentricity;
                inclination = missionData.OrbitData.Inclination;
                period = missionData.OrbitData.Period;
                jdFinish = missionData.stopJD;

                o = 279;
                w = 0;
                meganAnomaly = 0;
                elementsEpoch = 2436116.5;
            }
            else
            {
                throw new InvalidOperationException("Unknown Santa");
            }

            EllipticalOrbit ellipticalOrbit = new EllipticalOrbit(pericenter, eccentricity, inclination, o, w, meganAnomaly, period, elementsEpoch);
            DynamicEllipseBodyMath ellipseMath = new DynamicEllipseBodyMath(ellipticalOrbit, BodyMath.EquatorFrame);
            double orbitStartJD = missionData.launchJD + period;
            ellipseMath.GetPericenter = delegate (double jd)
            {
                // The difference is not scaled, so the ramp lasts one day. For example, 6 hours
                // in, f = 0.25 and the pericenter is 6586 * 0.25 + 6562.13 * 0.75, about 6568.1.
                double f = MathEx.clamp01((jd - orbitStartJD));

                return pericenter * f + 6562.13 * (1 - f);
            };
            ellipseMath.GetEccentricity = delegate (double jd)
            {
                double f = MathEx.clamp01((jd - orbitStartJD));

                // Eccentricity starts at 0 at orbitStartJD and reaches the mission value a day
                // later.
                return eccentricity * f;
            };
            ellipseMath.MaxValidDate = jdFinish;
            
            SolarOrbit orbit = new SolarOrbit(obj.name + " geo", earth, SolarOrbit.OrbitType.Orbiting,
                ellipseMath, IsRegular(eccentricity));
            orbit.startJD = orbitStartJD;
            orbit.finishJD = jdFinish;

            return new List<SolarOrbit> { orbit };
        }
    }
}
