/*
 * Builds the spline-driven path for one of two recognised lander objects and throws for any other
 * id. The spline's end is trimmed by a per-object fall time, and its start is blended toward
 * another mission's orbit. Then either a landing stage and a stationary stage are appended, or the
 * spline's end is pulled onto a point tied to the parent.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Evrerel.MathLib;

using Evrerel.Astronomy;

namespace Evrerel.Sky
{
	public class SplineLanderOrbitBuilder : OrbitBuilder
	{
		public SplineLanderOrbitBuilder()
		{
		}

		public override List<SolarOrbit> CreateOrbits(SolarObject obj,
			MissionData missionData, SolarObject parent)
		{
			BaseSolarObject parentObj = parent.baseObject;
			BaseSolarObject target = null;
			int splineId = 0;
			double fallTime = 0.0;

			if (obj.id == 199706103)
			{
				target = Objects.Instance.FindSolarObjectById(6).baseObject;
				splineId = 199706101;
				fallTime = 0.1225;
			}
			else if (obj.id == 200500104)
			{
				target = parentObj;
				splineId = 200500101;
				fallTime = 0.0;
			}
			else
			{
				throw new InvalidOperationException("Unknown Spline Lander");
			}

			SplineBodyMath startSpline = new SplineBodyMath("MissionOrbits/" + obj.name);
			SolarOrbit startOrbit = new SolarOrbit(obj.name + " spline",
				target, SolarOrbit.OrbitType.Passing, startSpline, false);

			startOrbit.startJD = missionData.launchJD;
			// Worked example: with LastJD 110.0 and fallTime 0.1225, the spline stage ends at
			// 109.8775, and that last slice goes to the landing stage.
			double finishJD = startSpline.LastJD - fallTime;
			startOrbit.finishJD = finishJD;

			startSpline.MaxValidDate = startSpline.LastJD;

			MissionSolarObject splineData = Objects.Instance.FindMissionById(splineId);
			BaseSolarObject splineTarget = splineData.baseObject;
			// Half the span from the spline's first date to the trimmed finish, e.g. (109.8775 -
			// 100.0) * 0.5 = 4.93875, is used for the start correction and, in the second branch,
			// for the finish correction too.
			double correctionTime = (startOrbit.finishJD - startSpline.FirstJD) * 0.5;
			startSpline.StartCorrection(splineTarget.OrbitByJD(startSpline.FirstJD).bodyMath,
				startSpline.FirstJD, correctionTime);

			if (obj.id == 199706103)
			{
				SolarOrbit stationaryOrbit = CreateStationary(missionData, parent);
				stationaryOrbit.startJD = startSpline.LastJD;
				stationaryOrbit.finishJD = startSpline.LastJD + 0.05;

				LandingBodyMath landingMath = new LandingBodyMath(parentObj.orbits[0].bodyMath,
					startSpline, stationaryOrbit.bodyMath, finishJD, startSpline.LastJD);

				SolarOrbit landingOrbit = new SolarOrbit(obj.name + " landing", parentObj,
					SolarOrbit.OrbitType.Orbiting, landingMath, false);

				landingOrbit.startJD = finishJD;
				landingOrbit.finishJD = startSpline.LastJD;

				return new List<SolarOrbit>() { startOrbit, landingOrbit, stationaryOrbit };
			}
			else if (obj.id == 200500104)
			{
				// The end target is the parent's position at LastJD plus a vector along the
				// spline's starting direction that is 0.85 of the parent's radius long.
				Vector3D shift = startSpline.GetPosition(startSpline.FirstJD).normalized * parentObj.Radius * 0.85;
				startSpline.FinishCorrection(parentObj.GetPosition(startSpline.LastJD, Vector3D.zero) + shift,
					startSpline.LastJD, correctionTime);
			}
			
			return new List<SolarOrbit>() { startOrbit };
		}
	}
}
