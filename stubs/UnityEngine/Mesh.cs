// Stand-in for the Unity engine's Mesh: keeps the vertex data assigned to it; bounds, normals and combining are computed for real.
using System;

namespace UnityEngine
{
	public class Mesh : Object
	{
		Vector3[] _vertices;
		Vector3[] _normals;
		Vector4[] _tangents;
		Vector2[] _uv;
		Vector2[] _uv2;
		Color[] _colors;
		int[] _triangles;

		// Like Unity, reading an array gives a copy (empty when never set); changes count only once assigned back.
		static T[] CopyOf<T>(T[] array) { return array == null ? new T[0] : (T[])array.Clone(); }

		public Vector3[] vertices { get { return CopyOf(_vertices); } set { _vertices = CopyOf(value); } }
		public Vector3[] normals { get { return CopyOf(_normals); } set { _normals = CopyOf(value); } }
		public Vector4[] tangents { get { return CopyOf(_tangents); } set { _tangents = CopyOf(value); } }
		public Vector2[] uv { get { return CopyOf(_uv); } set { _uv = CopyOf(value); } }
		public Vector2[] uv2 { get { return CopyOf(_uv2); } set { _uv2 = CopyOf(value); } }
		public Color[] colors { get { return CopyOf(_colors); } set { _colors = CopyOf(value); } }

		// Assigning triangles recalculates the bounds, as in Unity.
		public int[] triangles
		{
			get { return CopyOf(_triangles); }
			set
			{
				_triangles = CopyOf(value);
				RecalculateBounds();
			}
		}

		public Bounds bounds { get; set; }

		// A copy with the same data, bounds and name (what instantiating a mesh gives).
		internal Mesh Copy()
		{
			var copy = new Mesh();
			copy._vertices = _vertices;
			copy._normals = _normals;
			copy._tangents = _tangents;
			copy._uv = _uv;
			copy._uv2 = _uv2;
			copy._colors = _colors;
			copy._triangles = _triangles;
			copy.bounds = bounds;
			copy.name = name;
			return copy;
		}

		// The smallest axis-aligned box around the vertices (zero size at the origin when there are none).
		public void RecalculateBounds()
		{
			if (_vertices == null || _vertices.Length == 0)
			{
				bounds = new Bounds(Vector3.zero, Vector3.zero);
				return;
			}
			Vector3 min = _vertices[0], max = _vertices[0];
			foreach (Vector3 v in _vertices)
			{
				min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
				max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
			}
			bounds = new Bounds((min + max) * 0.5f, max - min);
		}

		// Each vertex gets the normalized sum of the (area-weighted) normals of the triangles that use it;
		// a triangle's front is the side from which its corners run clockwise.
		public void RecalculateNormals()
		{
			int count = _vertices == null ? 0 : _vertices.Length;
			var result = new Vector3[count];
			if (_triangles != null)
				for (int i = 0; i + 2 < _triangles.Length; i += 3)
				{
					int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
					Vector3 e1 = _vertices[b] - _vertices[a], e2 = _vertices[c] - _vertices[a];
					var n = new Vector3(e1.y * e2.z - e1.z * e2.y, e1.z * e2.x - e1.x * e2.z, e1.x * e2.y - e1.y * e2.x);
					result[a] += n;
					result[b] += n;
					result[c] += n;
				}
			for (int i = 0; i < count; i++)
				result[i] = result[i].normalized;
			_normals = result;
		}

		// Replaces this mesh by all the given meshes, each moved by its transform, merged into one list of triangles.
		public void CombineMeshes(CombineInstance[] combine)
		{
			int total = 0;
			bool hasNormals = false, hasTangents = false, hasUv = false, hasUv2 = false, hasColors = false;
			int triangleCount = 0;
			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				if (m == null || m._vertices == null)
					continue;
				total += m._vertices.Length;
				hasNormals |= m._normals != null && m._normals.Length > 0;
				hasTangents |= m._tangents != null && m._tangents.Length > 0;
				hasUv |= m._uv != null && m._uv.Length > 0;
				hasUv2 |= m._uv2 != null && m._uv2.Length > 0;
				hasColors |= m._colors != null && m._colors.Length > 0;
				triangleCount += m._triangles == null ? 0 : m._triangles.Length;
			}

			var vertices = new Vector3[total];
			var normals = hasNormals ? new Vector3[total] : null;
			var tangents = hasTangents ? new Vector4[total] : null;
			var uv = hasUv ? new Vector2[total] : null;
			var uv2 = hasUv2 ? new Vector2[total] : null;
			var colors = hasColors ? new Color[total] : null;
			var triangles = new int[triangleCount];
			int offset = 0, t = 0;
			foreach (CombineInstance ci in combine)
			{
				Mesh m = ci.mesh;
				if (m == null || m._vertices == null)
					continue;
				Matrix4x4 x = ci.transform;
				Matrix4x4 normalMatrix = x.inverse;
				int n = m._vertices.Length;
				for (int i = 0; i < n; i++)
				{
					Vector3 v = m._vertices[i];
					vertices[offset + i] = new Vector3(
						x.m00 * v.x + x.m01 * v.y + x.m02 * v.z + x.m03,
						x.m10 * v.x + x.m11 * v.y + x.m12 * v.z + x.m13,
						x.m20 * v.x + x.m21 * v.y + x.m22 * v.z + x.m23);
					if (hasNormals && m._normals != null && i < m._normals.Length)
					{
						// Normals go by the inverse transpose, so they stay perpendicular under scaling.
						Vector3 d = m._normals[i];
						normals[offset + i] = new Vector3(
							normalMatrix.m00 * d.x + normalMatrix.m10 * d.y + normalMatrix.m20 * d.z,
							normalMatrix.m01 * d.x + normalMatrix.m11 * d.y + normalMatrix.m21 * d.z,
							normalMatrix.m02 * d.x + normalMatrix.m12 * d.y + normalMatrix.m22 * d.z);
					}
					if (hasTangents && m._tangents != null && i < m._tangents.Length)
					{
						Vector4 d = m._tangents[i];
						tangents[offset + i] = new Vector4(
							x.m00 * d.x + x.m01 * d.y + x.m02 * d.z,
							x.m10 * d.x + x.m11 * d.y + x.m12 * d.z,
							x.m20 * d.x + x.m21 * d.y + x.m22 * d.z,
							d.w);
					}
					if (hasUv && m._uv != null && i < m._uv.Length)
						uv[offset + i] = m._uv[i];
					if (hasUv2 && m._uv2 != null && i < m._uv2.Length)
						uv2[offset + i] = m._uv2[i];
					if (hasColors && m._colors != null && i < m._colors.Length)
						colors[offset + i] = m._colors[i];
				}
				if (m._triangles != null)
					foreach (int index in m._triangles)
						triangles[t++] = index + offset;
				offset += n;
			}

			_vertices = vertices;
			_normals = normals;
			_tangents = tangents;
			_uv = uv;
			_uv2 = uv2;
			_colors = colors;
			_triangles = triangles;
			RecalculateBounds();
		}
	}
}
