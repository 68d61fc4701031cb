/*
 * Builds a launch, a sun-centred spline leg and a run of ellipses read from element data, with
 * each stage starting where the previous one ends. The spline's start is corrected toward a point
 * derived from Earth's motion, and the launch stage is built on it afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

using Evrerel.MathLib;

using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	public class UlyssesOrbitBuilder : OrbitBuilder
	{
		public UlyssesOrbitBuilder()
		{
		}

		public override List<SolarOrbit> CreateOrbits(SolarObject obj,
			MissionData missionData, SolarObject parent)
		{
			BaseSolarObject parentObj = Objects.earth.baseObject;
			BaseSolarObject sun = Objects.sun.baseObject;


			// orbit to jupiter
			SplineBodyMath spline = new SplineBodyMath("MissionOrbits/" + obj.name);
			SolarOrbit passingOrbit = new SolarOrbit(obj.name + " spline",
				sun, SolarOrbit.OrbitType.Passing, spline, false);

			passingOrbit.startJD = spline.FirstJD;
			passingOrbit.finishJD = spline.LastJD;

			Vector3D earthStart, earthOrigin;
			// Gets a start offset and an origin from Earth's orbit and the spline at the spline's
			// first date. The correction target is Earth's ecliptic position plus that offset,
			// minus 0.0015 times the origin, blended in over 1.0.
			TwoPointSplineBodyMath.SetStartXS(parentObj.orbits[0].bodyMath, spline, spline.FirstJD,
				out earthStart, out earthOrigin);
			Vector3D parentPosition = parentObj.GetEclipticPosition(spline.FirstJD);
			spline.StartCorrection(parentPosition + earthStart - earthOrigin * 0.0015,
				spline.FirstJD, 1.0);

			// launch
			SolarOrbit launchOrbit = CreateLaunch(missionData, parentObj, spline, spline.FirstJD);

			// ellipses
			MultiEllipseBodyMath fullMath = new MultiEllipseBodyMath("MissionOrbits/" + obj.name + "Elements");
			SolarOrbit ellipsesOrbit = new SolarOrbit(obj.name + " ellipses",
				sun, SolarOrbit.OrbitType.Orbiting, fullMath, IsRegular(fullMath.MaxEccentricity), 1.0);

			ellipsesOrbit.startJD = spline.LastJD;
			ellipsesOrbit.finishJD = fullMath.LastJD;

			return new List<SolarOrbit>() { launchOrbit, passingOrbit, ellipsesOrbit };
		}
	}
}
