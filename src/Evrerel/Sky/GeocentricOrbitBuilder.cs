/*
 * Builds three Earth-centred segments for a mission on a fixed Keplerian orbit taken from its
 * orbit data: a short launch, a one-day merge, then the ellipse until stopJD. The merge blends the
 * launch path into the ellipse between launchJD and startJD, so those two dates must match the
 * boundaries of the neighbouring segments.
 */
using UnityEngine;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class GeocentricOrbitBuilder : OrbitBuilder
    {
        public override System.Collections.Generic.List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var earth = Objects.earth.baseObject;
            IBodyMath earthBody = earth.orbits[0].bodyMath;

            // The launch lasts 0.007 day, and the merge then runs one full day to startJD.
            double launchJD = missionData.launchJD + 0.007;
            double startJD = launchJD + 1;

            var od = missionData.OrbitData;
            var ellipse = new BodyMath(
                new EllipticalOrbit(AstroConstants.Pericenter(od.SemiMajorAxis, od.Eccentricity), od.Eccentricity,
                    od.Inclination, od.AscendingNode, od.ArgOfPericenter, od.MeanAnomaly, od.Period,
                    od.Epoch, false),
                null, BodyMath.EquatorFrame, earthBody);
            SolarOrbit mainObj = new SolarOrbit(obj.name, earth, SolarOrbit.OrbitType.Orbiting, ellipse, IsRegular(od.Eccentricity), 1);
            mainObj.startJD = startJD;
            mainObj.finishJD = missionData.stopJD;

            // Launch site 1 passes 56.1 as the extra launch parameter, and every other site passes
            // 0.
            double htLaunchAlt = missionData.launchSiteID == 1 ? 56.1 : 0;
            var launch = new LaunchBodyMath(earthBody, null, missionData.launchJD, launchJD, LaunchLonLatAlt(missionData), htLaunchAlt);
            SolarOrbit launchObj = new SolarOrbit(obj.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launch, false);
            launchObj.startJD = missionData.launchJD;
            launchObj.finishJD = launchJD;

            var merge = new MergeEllipseBodyMath(earthBody, launch, ellipse, launchJD, startJD);
            // Reuses the ellipse's regular flag, so the merge segment is classed the same as the
            // orbit it joins.
            SolarOrbit mergeObj = new SolarOrbit(obj.name + " merge", earth, SolarOrbit.OrbitType.Orbiting, merge, mainObj.regularOrbit, 1);
            mergeObj.startJD = launchJD;
            mergeObj.finishJD = startJD;

            return new System.Collections.Generic.List<SolarOrbit> { launchObj, mergeObj, mainObj };
        }

    }
}
