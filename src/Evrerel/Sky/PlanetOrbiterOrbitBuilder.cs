/*
 * Builds an orbiter's path from two data sets named after the mission: a spline for the transfer
 * and a multi-ellipse series for the orbital phase around the parent. The spline is attached to
 * Earth when the parent is Earth and to the Sun otherwise. A segment from CreateLaunch leads into
 * the spline's first sample, and the ellipses take over at its last sample. FinishCorrection then
 * adjusts the spline's end against the ellipse series at that hand-off.
 */
using System.Collections.Generic;
using Evrerel.Astronomy;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class PlanetOrbiterOrbitBuilder : OrbitBuilder
    {
        public override List<SolarOrbit> CreateOrbits(SolarObject obj, MissionData missionData, SolarObject parent)
        {
            BaseSolarObject earth = Objects.earth.baseObject;
            BaseSolarObject sun = Objects.sun.baseObject;
            BaseSolarObject planet = parent.baseObject;

            SplineBodyMath orbiterTrajectory = new SplineBodyMath("MissionOrbits/" + missionData.name);

            // For an Earth parent the spline is an Orbiting segment of Earth, otherwise a Passing
            // segment of the Sun.
            SolarOrbit orbit1 = planet == earth ? 
                new SolarOrbit(missionData.name + " spline", earth, SolarOrbit.OrbitType.Orbiting, orbiterTrajectory) :
                new SolarOrbit(missionData.name + " spline", sun, SolarOrbit.OrbitType.Passing, orbiterTrajectory);
            orbit1.startJD = orbiterTrajectory.FirstJD;
            orbit1.finishJD = orbiterTrajectory.LastJD;

            SolarOrbit orbit2 = CreateLaunch(missionData, earth, orbiterTrajectory, orbiterTrajectory.FirstJD);

            MultiEllipseBodyMath planetTrajectory2 = new MultiEllipseBodyMath("MissionOrbits/" + missionData.name + "Elements");
            // IsRegular is judged from the largest eccentricity in the series, and correctionTime
            // of 1 is passed to the ellipse segment.
            double correctionTime = 1;
            SolarOrbit orbit3 = new SolarOrbit(missionData.name + " ellipses", planet, SolarOrbit.OrbitType.Orbiting,
              planetTrajectory2, IsRegular(planetTrajectory2.MaxEccentricity), correctionTime);
            orbit3.startJD = orbiterTrajectory.LastJD;
            // Needs both maths to exist; it adjusts the spline's end at LastJD toward the ellipse
            // series with 0.5 as the correction argument.
            orbiterTrajectory.FinishCorrection(planetTrajectory2, orbiterTrajectory.LastJD, 0.5);

            // Only this id gets an end date and a validity cap at the last ellipse epoch; for
            // other ids the ellipse segment stays open-ended.
            if (obj.id == 200403001)
            {
                planetTrajectory2.MaxValidDate = planetTrajectory2.LastJD;
                orbit3.finishJD = planetTrajectory2.LastJD;
            }
            
            // Time order: launch, transfer spline, ellipses.
            return new List<SolarOrbit> { orbit2, orbit1, orbit3 };
        }
    }
}
