/*
 * Builds a sun-centred path from three parts: a spline file, a launch that feeds into the spline's
 * first sample, and a final leg from the spline's last state to the parent body by arriveJD. The
 * final leg takes its start position and velocity from the spline and its end from the parent's
 * orbit, so it joins both neighbours.
 */
using UnityEngine;
using Evrerel.Astronomy;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class HayabusaOrbitBuilder : OrbitBuilder
    {
        public override System.Collections.Generic.List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            var earth = Objects.earth.baseObject;
            var sun = Objects.sun.baseObject;
            var itok = parent.baseObject; // Asteroid

            double arriveJD = 2458300.0000;

            var motion = new SplineBodyMath("MissionOrbits/" + obj.name);
            var motionObj = new SolarOrbit(obj.name + " spline", sun, SolarOrbit.OrbitType.Passing, motion, false);
            motionObj.startJD = motion.FirstJD;
            motionObj.finishJD = motion.LastJD;

            var launchObj = CreateLaunch(missionData, earth, motion, motion.FirstJD);

            Vector3D start, startV; TwoPointSplineBodyMath.SetStartXS(sun.orbits[0].bodyMath, motion, motion.LastJD, out start, out startV);
            Vector3D finish, finishV; TwoPointSplineBodyMath.SetFinishXS(sun.orbits[0].bodyMath, itok.orbits[0].bodyMath, arriveJD, out finish, out finishV);
            // Pulls the end point back along its own direction by the parent's radius times
            // MagicStationaryLift, so the leg stops that far short of the body's centre.
            finish -= finish.normalized * itok.Radius * MagicStationaryLift;
            var circle = new TwoPointCircleBodyMath(start, finish, startV, finishV, motion.LastJD, arriveJD);

            circle.MaxValidDate = arriveJD;
            var circleObj = new SolarOrbit(obj.name + " circle", sun, SolarOrbit.OrbitType.Orbiting, circle, false);
            circleObj.startJD = motion.LastJD;
            circleObj.finishJD = arriveJD;

            return new System.Collections.Generic.List<SolarOrbit> { launchObj, motionObj, circleObj };
        }
    }
}
