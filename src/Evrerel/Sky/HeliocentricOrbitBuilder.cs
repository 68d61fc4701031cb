/*
 * Builds three back-to-back parts: a launch, a spline from the mission's file, and sun-centred
 * ellipses from its elements file. The spline's end is corrected toward the ellipses, so the
 * hand-off at spline.LastJD has no jump.
 */
using System.Linq;
using UnityEngine;
using Evrerel.Astronomy;
using Evrerel.Astronomy.Planets.Celestia;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class HeliocentricOrbitBuilder : OrbitBuilder
    {
        public override System.Collections.Generic.List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var earth = Objects.earth.baseObject;
            var sun = Objects.sun.baseObject;
            var parentBase = sun;

            // These two object ids place the spline around Earth instead of the sun.
            switch (obj.id)
            {
                case 200604701:
                case 200604702:
                    parentBase = earth;
                    break;
            }

            var spline = new SplineBodyMath("MissionOrbits/" + obj.name);
            var splineObj = new SolarOrbit(obj.name + " spline", parentBase, SolarOrbit.OrbitType.Orbiting, spline, false);
            splineObj.startJD = spline.FirstJD;
            splineObj.finishJD = spline.LastJD;

            var ellipses = new MultiEllipseBodyMath("MissionOrbits/" + obj.name + "Elements");
            var ellipsesObj = new SolarOrbit(obj.name + " ellipses", sun, SolarOrbit.OrbitType.Orbiting, ellipses, IsRegular(ellipses.MaxEccentricity), 1);
            ellipsesObj.startJD = spline.LastJD;
            // Object 200500101 keeps its ellipses until the mission's stopJD, and every other
            // object keeps them 365 days past the last element set.
            if (obj.id == 200500101)
                ellipsesObj.finishJD = missionData.stopJD;
            else
                ellipsesObj.finishJD = ellipses.LastJD + 365;

            // The correction window is 10 days at most and shorter for a shorter spline: a 6-day
            // spline is corrected over all 6 days.
            spline.FinishCorrection(ellipses, spline.LastJD, System.Math.Min(10, spline.LastJD - spline.FirstJD));

            var launchObj = CreateLaunch(missionData, earth, spline, spline.FirstJD);

            return new System.Collections.Generic.List<SolarOrbit> { launchObj, splineObj, ellipsesObj };
        }
    }
}
