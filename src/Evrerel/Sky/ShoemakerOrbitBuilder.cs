/*
 * Builds a comet rendezvous path from two data splines named after the mission, one Sun-centred
 * and one comet-centred, bridged by generated segments. A launch from Earth feeds a circle arc
 * around the Sun that ends at the Sun spline's first sample. The Sun spline runs until 20 days
 * before the comet spline starts, and a two-point merge spline covers those 20 days. After the
 * comet spline's last sample, the craft is held at a fixed point on the comet until stopJD. The
 * launch math is given the circle as its follow-on trajectory, so the circle must be built before
 * it.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class ShoemakerOrbitBuilder : OrbitBuilder
    {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            BaseSolarObject earth = Objects.earth.baseObject;
            BaseSolarObject sun = Objects.sun.baseObject;
            BaseSolarObject comet = parent.baseObject;

            IBodyMath earthMath = earth.orbits[0].bodyMath;
            IBodyMath sunMath = sun.orbits[0].bodyMath;

            // sun
            SplineBodyMath sunOrbiterTrajectory = new SplineBodyMath("MissionOrbits/" + missionData.name + "Sun");
            SolarOrbit sunOrbit = new SolarOrbit(missionData.name + " splineSun", sun, SolarOrbit.OrbitType.Passing, sunOrbiterTrajectory);
            sunOrbit.startJD = sunOrbiterTrajectory.FirstJD;
            double toSunJD = missionData.launchJD + 0.03;

            // sun circle
            Vector3D aFirst, aLast, bFirst, bLast;
            // bFirst and aFirst are the Sun spline's X and S at its first sample, against the
            // Sun's math.
            TwoPointSplineBodyMath.SetFinishXS(sunMath, sunOrbiterTrajectory, sunOrbiterTrajectory.FirstJD, out bFirst, out aFirst);
            Vector3D eFirst, eLast;
            // aLast and eLast are Earth's X and S at toSunJD, against the Sun's math.
            TwoPointSplineBodyMath.SetFinishXS(sunMath, earthMath, toSunJD, out aLast, out eLast);
            bLast = eLast.normalized * 80;

            // A push of length 1.03, perpendicular to bLast and the down axis, moves the arc's
            // start sideways off Earth's point.
            Vector3D forceFirst = Vector3D.Cross(bLast, Vector3D.down).normalized * 1.03;
            Vector3D point1 = (aLast + forceFirst);

            // Starts at point1 with start S = eLast + bLast (Earth's S plus a length-80 vector
            // along it), and ends at the spline's first X and S.
            TwoPointCircleBodyMath sunCircle = new TwoPointCircleBodyMath(point1,
                bFirst, eLast + bLast, aFirst,
                toSunJD, sunOrbiterTrajectory.FirstJD);
            SolarOrbit circleOrbit = new SolarOrbit(missionData.name + " circle", sun, SolarOrbit.OrbitType.Passing, sunCircle);
            circleOrbit.startJD = toSunJD;
            circleOrbit.finishJD = sunOrbiterTrajectory.FirstJD;

            // earth
            LaunchBodyMath launchMath = new LaunchBodyMath(earthMath, sunCircle, missionData.launchJD, toSunJD, LaunchLonLatAlt(missionData), 40);
            SolarOrbit launchOrbit = new SolarOrbit(missionData.name + " launch", earth, SolarOrbit.OrbitType.Orbiting, launchMath);
            launchOrbit.startJD = missionData.launchJD;
            launchOrbit.finishJD = toSunJD;
            
            // comet
            SplineBodyMath cometTrajectory = new SplineBodyMath("MissionOrbits/" + missionData.name + "Target");
            SolarOrbit toCometOrbit = new SolarOrbit(missionData.name + " splineTarget", comet, SolarOrbit.OrbitType.Orbiting, cometTrajectory);
            double toCometLastJD = cometTrajectory.LastJD;
            toCometOrbit.startJD = cometTrajectory.FirstJD;
            toCometOrbit.finishJD = toCometLastJD;
            // The Sun spline is cut 20 days before the comet spline starts, leaving that gap for
            // the merge segment.
            double plotCorrectionJD = toCometOrbit.startJD - 20;
            sunOrbit.finishJD = plotCorrectionJD;
            // Adjusts the Sun spline's end toward the comet spline at the comet spline's start,
            // with 300 as the correction argument.
            sunOrbiterTrajectory.FinishCorrection(cometTrajectory, toCometOrbit.startJD, 300);

            // The comet orbit active at the merge start is the frame for the merge spline and the
            // final stationary point.
            IBodyMath comettMath = comet.OrbitByJD(plotCorrectionJD).bodyMath;
            TwoPointSplineBodyMath mergeMath = new TwoPointSplineBodyMath(comettMath, sunOrbiterTrajectory, cometTrajectory, plotCorrectionJD, toCometOrbit.startJD);
            SolarOrbit mergeOrbit = new SolarOrbit(missionData.name + " merge", comet, SolarOrbit.OrbitType.Orbiting, mergeMath);
            mergeOrbit.startJD = plotCorrectionJD;
            mergeOrbit.finishJD = toCometOrbit.startJD;

            // telo
            Vector3D cometPosition = (QuaternionD.Inverse(comet.GetLocalRotation(toCometLastJD)) * cometTrajectory.GetPosition(toCometLastJD));
            double r, lat;
            MathEx.DecartToLonLatDeg(cometPosition, out r, out lat);
            IBodyMath telloMath = new StationaryBodyMath(comettMath, lat, r, cometPosition.magnitude);
            // The stationary segment of the parent, with true and 1 as its last two arguments,
            // holds the craft from the comet spline's end to stopJD.
            SolarOrbit orbit5 = new SolarOrbit(missionData.name, parent.baseObject, SolarOrbit.OrbitType.Stationary, telloMath, true, 1);
            orbit5.startJD = toCometLastJD;
            orbit5.finishJD = missionData.stopJD;

            return new List<SolarOrbit> { launchOrbit, circleOrbit, sunOrbit, mergeOrbit, toCometOrbit, orbit5 };
        }
    }
}
