/*
 * Builds a launch from Earth, a sun-centred spline, a spline relative to the parent body and a
 * final elliptical orbit about that body; both splines are loaded by mission name. The sun
 * spline's end is corrected toward the target spline, and the ellipse takes over when the target
 * spline ends.
 */
using UnityEngine;
using System.Collections.Generic;

using Evrerel.MathLib;

using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	public class VenusExpressOrbitBuilder : OrbitBuilder
	{
		public VenusExpressOrbitBuilder()
		{
		}

		public override List<SolarOrbit> CreateOrbits(SolarObject obj,
			MissionData missionData, SolarObject parent)
		{
			BaseSolarObject parentObj = Objects.earth.baseObject;
			BaseSolarObject sun = Objects.sun.baseObject;
			BaseSolarObject target = parent.baseObject;

			// orbit around sun
			SplineBodyMath spline = new SplineBodyMath("MissionOrbits/" + missionData.name + "Sun");
			SolarOrbit passingOrbit = new SolarOrbit(missionData.name + " splineSun",
				sun, SolarOrbit.OrbitType.Passing, spline, false);

			passingOrbit.startJD = spline.FirstJD;
			passingOrbit.finishJD = spline.LastJD;

			// launch
			SolarOrbit launchOrbit = CreateLaunch(missionData, parentObj, spline, spline.FirstJD);

			// target
			SplineBodyMath targetSpline = new SplineBodyMath("MissionOrbits/" + missionData.name + "Target");
			SolarOrbit targetOrbit = new SolarOrbit(missionData.name + " splineTarget",
				target, SolarOrbit.OrbitType.Passing, targetSpline, false);

			targetOrbit.startJD = spline.LastJD;
			targetOrbit.finishJD = targetSpline.LastJD;

			// Joins the sun spline's end to the target spline at the hand-over date, over 0.5.
			spline.FinishCorrection(targetSpline, spline.LastJD, 0.5);

			double ae = 4.234424854233766E-05;

			double eccentricity = 0.8403371451040925;
			double inclination = 91.17925950125336;
			double ascNode = 109.8033278065623;
			double argPeri = 101.1947249271743;
			double meanAnomaly = 11.49112446476343;
			double period = 1.008307214240814;
			double epochJD = 2453855.567071759;

			// The first argument is the distance slot that the other builders fill with a
			// pericenter; here it is ae scaled by the constant shown.
			Astronomy.Planets.Celestia.Orbit orb = new Astronomy.Planets.Celestia.EllipticalOrbit(
				ae * 1.495978707e+08, eccentricity, inclination, ascNode, argPeri, meanAnomaly, period, epochJD, false);

			// Both frame arguments are ecliptic, unlike the equatorial frame used by the
			// near-Earth builder.
			var math = new BodyMath(orb, null, BodyMath.EclipticFrame, BodyMath.EclipticFrame);

			SolarOrbit orbiterOrbit = new SolarOrbit(missionData.name, target, SolarOrbit.OrbitType.Orbiting, math, IsRegular(eccentricity));

			orbiterOrbit.startJD = targetSpline.LastJD;

			return new List<SolarOrbit>() { launchOrbit, passingOrbit, targetOrbit, orbiterOrbit };
		}
	}
}
