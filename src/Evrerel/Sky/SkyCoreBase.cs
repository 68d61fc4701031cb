using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	/// <summary>
	/// The scene-wide state the sky code reads: the viewer, the selection and the projection
	/// settings. The program's start derives from it and fills them in.
	/// </summary>
	public class SkyCoreBase : MonoBehaviour
	{
		public static IViewer Viewer { get; protected set; }

		protected static ISelection Selection;

		public static SkyObject SelectedObject
		{
			get { return Selection == null ? null : Selection.SelectedObject; }
		}

		/// <summary>
		/// The scene origin: object positions are their scaled positions minus this point.
		/// </summary>
		public static Vector3D NavigatorCenter
		{
			get { return Viewer.ZeroPoint; }
		}

		/// <summary>
		/// The observer in scene coordinates.
		/// </summary>
		public static Vector3D NavigatorPosition
		{
			get { return Viewer.Position; }
		}

		/// <summary>
		/// With this on, bodies get a projection of their own built in double precision
		/// (UpdateMatrix), so near bodies far from the zero point keep their depth precision.
		/// </summary>
		public static bool ProjectionHighQuality { get; set; } = true;

		/// <summary>
		/// The missions surfaces currently enabled on bodies.
		/// </summary>
		static readonly List<MissionsSurface> missionsSurfaces = new List<MissionsSurface>();

		public static void SurfaceEnabled(MissionsSurface surface)
		{
			if (!missionsSurfaces.Contains(surface))
				missionsSurfaces.Add(surface);
		}

		public static void SurfaceDisabled(MissionsSurface surface)
		{
			missionsSurfaces.Remove(surface);
		}

		/// <summary>
		/// An object the view is busy with: selected, followed or tracked. Its resources are kept
		/// loaded while it is busy, even when it is drawn as a point.
		/// </summary>
		public static bool IsBusy(SkyObject obj)
		{
			return Viewer != null && (Viewer.IsNeeded(obj) || Viewer.TrackedObject == obj);
		}

		/// <summary>
		/// model-view-projection for an object drawn with localToWorld, seen from viewerPosition
		/// with the viewer's rotation and field of view, depth range near .. near + farMinusNear.
		/// The translation to the viewer is taken in double precision.
		/// </summary>
		public static void UpdateMatrix(ref Matrix4x4 mvp, Vector3D viewerPosition, Matrix4x4 localToWorld, double near, double farMinusNear)
		{
			Matrix4x4 model = localToWorld;
			model[0, 3] = (float)(localToWorld[0, 3] - viewerPosition.x);
			model[1, 3] = (float)(localToWorld[1, 3] - viewerPosition.y);
			model[2, 3] = (float)(localToWorld[2, 3] - viewerPosition.z);

			// Camera space looks down -z.
			Matrix4x4 view = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1)) *
				Matrix4x4.TRS(Vector3.zero, Quaternion.Inverse((Quaternion)Viewer.Rotation), Vector3.one);

			near = Math.Max(near, 1e-6);
			double far = near + Math.Max(farMinusNear, 1e-6);
			double f = 1.0 / Viewer.Tan;
			var projection = new Matrix4x4();
			projection[0, 0] = (float)(f * Screen.height / Screen.width);
			projection[1, 1] = (float)f;
			projection[2, 2] = (float)(-(far + near) / (far - near));
			projection[2, 3] = (float)(-2 * far * near / (far - near));
			projection[3, 2] = -1;

			mvp = projection * view * model;
		}
	}
}
