/*
 * A trajectory line mesh that records the time and reference point of each generation, so later
 * refreshes can correct the shift of a scaled trajectory, and tells its shader whether to draw the
 * path as a repeating cycle.
 */
using UnityEngine;
using Evrerel.Sky;
using Evrerel.MathLib;
using System;

public class SolarWalkLineMesh : LineMesh
{
		double _genMeshJD;
		Vector3D _genMeshCurrent;

		public override void GenerateMesh(IndexedDeque<Vector3D> pos, int from, int firstVisible, int lastVisible, Vector3D current, Vector3D trajectoryShift)
		{
				_genMeshJD = TimeManager.Instance.JD;
				_genMeshCurrent = current;
				GenerateBaseMesh (pos, from, firstVisible, lastVisible, current, trajectoryShift);
		}

		bool canBeCycled = false;

		public override void RefreshParameters(int from, int firstVisible, int lastVisible, Vector3D current, Vector3D shift)
		{
				// When scaled, the shift is how far the trajectory position at the generation time
				// lies from the current point recorded at that generation.
				Vector3D shiftFix = transform.localScale.x == 1.0f ? Vector3D.zero : trajectoryObject.TrajectoryPosition (_genMeshJD, true) - _genMeshCurrent;

				base.RefreshParameters (from, firstVisible, lastVisible, current, shift + shiftFix);

				bool vv = false;

				if (vertices != null && canBeCycled) {
						// Four vertices per point, indexed relative to firstVertexIndex; both
						// endpoints must lie inside the array before they are sent.
						int fvInd = 4 * (firstVisible - firstVertexIndex);
						int lvInd = 4 * (lastVisible - firstVertexIndex);
						if (fvInd >= 0 && fvInd < vertices.Length && lvInd >= 0 && lvInd < vertices.Length) {
								meshRenderer.material.SetVector ("_FirstPoint", (Vector4)vertices [fvInd]);
								meshRenderer.material.SetVector ("_LastPoint", (Vector4)vertices [lvInd]);
								vv = true;
						}
				}

				// Cycling requires permission, valid endpoints and a time speed greater than twice
				// the trajectory period.
				bool tp = Math.Abs (TimeManager.Instance.JDspeed) > 2.0 * trajectoryObject.TrajectoryPeriod (TimeManager.Instance.JD);
				meshRenderer.material.SetInt ("_Cycle", (canBeCycled && tp && vv) ? 1 : 0);
		}

		public override void AllowToBeCycled(bool value)
		{
				canBeCycled = value;
		}

}
