/*
 * Builds a three-stage path for one mission: a launch from Earth, a sun-centred spline loaded from
 * the object's mission data, and an open-ended orbit driven by the Sun's and Earth's own motion.
 * The Lagrange math has to exist before the spline's finish correction, because that call joins
 * the spline's end to it.
 */
using UnityEngine;
using System.Collections.Generic;

using Evrerel.MathLib;

using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	public class SohoOrbitBuilder : OrbitBuilder
	{
		public SohoOrbitBuilder()
		{
		}

		public override List<SolarOrbit> CreateOrbits(SolarObject obj, 
			MissionData missionData, SolarObject parent)
		{
			BaseSolarObject parentObj = Objects.earth.baseObject;
			BaseSolarObject sun = Objects.sun.baseObject;


			// orbit around sun
			SplineBodyMath spline = new SplineBodyMath("MissionOrbits/" + obj.name);
			SolarOrbit passingOrbit = new SolarOrbit(obj.name + " spline",
				sun, SolarOrbit.OrbitType.Passing, spline, false);

			// The spline starts 0.07 days after launch, and the launch stage fills that gap,
			// ending exactly where the spline begins.
			double startSplineJD = missionData.launchJD + 0.07;

			passingOrbit.startJD = startSplineJD;
			passingOrbit.finishJD = spline.LastJD;

			SolarOrbit launchOrbit = CreateLaunch(missionData, parentObj, spline, startSplineJD);

			LagrangeBodyMath lagrangeMath = new LagrangeBodyMath(sun.orbits[0].bodyMath,
				parentObj.orbits[0].bodyMath, 3.0032888285434113e-06, 1, 1);

			SolarOrbit lagrangeOrbit = new SolarOrbit(obj.name + " lagrange", sun,
				SolarOrbit.OrbitType.Orbiting, lagrangeMath, true);
			lagrangeOrbit.startJD = passingOrbit.finishJD;

			spline.FinishCorrection(lagrangeMath, spline.LastJD, 10.0);

			return new List<SolarOrbit>() { launchOrbit, passingOrbit, lagrangeOrbit };
		}
	}
}
