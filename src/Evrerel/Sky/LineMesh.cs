using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	/// <summary>
	/// The mesh of a trajectory line. Each point of the path owns four vertices, two at the point
	/// and two at the next one: a quad that the line shader widens sideways (uv.y = ±1) across the
	/// segment's direction (the normal); uv.x is the point's number in the mesh. The vertices are
	/// relative to the position passed as current, so the line stays precise near the body.
	/// </summary>
	public abstract class LineMesh : MonoBehaviour
	{
		Mesh mesh;

		/// <summary>
		/// The path this line draws.
		/// </summary>
		public ITrajectoryObject trajectoryObject { get; set; }

		public MeshRenderer meshRenderer { get; private set; }

		/// <summary>
		/// The vertices of the last built mesh; point firstVertexIndex + k starts at vertex 4k.
		/// </summary>
		public Vector3[] vertices { get; private set; }

		public int firstVertexIndex { get; private set; }

		void Awake()
		{
			meshRenderer = GetComponent<MeshRenderer>();
			mesh = GetComponent<MeshFilter>().mesh;
		}

		public virtual void GenerateMesh(IndexedDeque<Vector3D> pos, int from, int firstVisible, int lastVisible, Vector3D current, Vector3D trajectoryShift)
		{
			GenerateBaseMesh(pos, from, firstVisible, lastVisible, current, trajectoryShift);
		}

		/// <summary>
		/// Builds the line through pos[from] .. the last point of pos, then places it.
		/// </summary>
		protected void GenerateBaseMesh(IndexedDeque<Vector3D> pos, int from, int firstVisible, int lastVisible, Vector3D current, Vector3D trajectoryShift)
		{
			var points = new Vector3[System.Math.Max(0, pos.FirstIndex + pos.Count - from)];
			for (int k = 0; k < points.Length; k++)
			{
				points[k] = (Vector3)(pos[from + k] - current);
			}
			vertices = FillMesh(mesh, points);
			firstVertexIndex = from;

			RefreshParameters(from, firstVisible, lastVisible, current, trajectoryShift);
		}

		/// <summary>
		/// Places the line: its points are relative to current, and shift is where the path's
		/// origin lies in the scene. firstVisible .. lastVisible is the part of the line to draw.
		/// </summary>
		public virtual void RefreshParameters(int from, int firstVisible, int lastVisible, Vector3D current, Vector3D shift)
		{
			transform.localPosition = (Vector3)(shift + current);
			meshRenderer.material.SetFloat("_FirstVisible", firstVisible - from);
			meshRenderer.material.SetFloat("_LastVisible", lastVisible - from);
		}

		/// <summary>
		/// Whether the line may be drawn as a closed cycle.
		/// </summary>
		public abstract void AllowToBeCycled(bool value);

		/// <summary>
		/// Puts the quads of a line through the points into the mesh; returns the vertices.
		/// </summary>
		internal static Vector3[] FillMesh(Mesh mesh, Vector3[] points)
		{
			int count = points.Length;
			var verts = new Vector3[count * 4];
			var normals = new Vector3[count * 4];
			var uv = new Vector2[count * 4];
			var triangles = new int[System.Math.Max(0, count - 1) * 6];
			for (int k = 0; k < count; k++)
			{
				Vector3 a = points[k];
				Vector3 b = k + 1 < count ? points[k + 1] : a;
				int v = k * 4;
				verts[v] = verts[v + 1] = a;
				verts[v + 2] = verts[v + 3] = b;
				normals[v] = normals[v + 1] = normals[v + 2] = normals[v + 3] = b - a;
				uv[v] = new Vector2(k, -1);
				uv[v + 1] = new Vector2(k, 1);
				uv[v + 2] = new Vector2(k + 1, -1);
				uv[v + 3] = new Vector2(k + 1, 1);
				if (k + 1 < count)
				{
					int t = k * 6;
					triangles[t] = v;
					triangles[t + 1] = v + 1;
					triangles[t + 2] = v + 2;
					triangles[t + 3] = v + 2;
					triangles[t + 4] = v + 1;
					triangles[t + 5] = v + 3;
				}
			}
			// Triangles go first, so they never point past the new vertices.
			mesh.triangles = new int[0];
			mesh.vertices = verts;
			mesh.normals = normals;
			mesh.uv = uv;
			mesh.triangles = triangles;
			return verts;
		}
	}
}
