using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// Builds a mesh from vertices pushed one by one (a position, and a normal and texture
	/// coordinate when used). SplitQuads makes two triangles of every four vertices pushed, in the
	/// order top left, top right, bottom left, bottom right.
	/// </summary>
	public static class ProceduralMesh
	{
		static readonly List<Vector3> positions = new List<Vector3>();
		static readonly List<Vector3> normals = new List<Vector3>();
		static readonly List<Vector2> coords1 = new List<Vector2>();
		static readonly List<int> indices = new List<int>();

		public static void Clear()
		{
			positions.Clear();
			normals.Clear();
			coords1.Clear();
			indices.Clear();
		}

		public static void PushPosition(Vector3 position)
		{
			positions.Add(position);
		}

		public static void PushNormal(Vector3 normal)
		{
			normals.Add(normal);
		}

		public static void PushCoord1(Vector2 coord)
		{
			coords1.Add(coord);
		}

		public static void SplitQuads()
		{
			for (int i = 0; i + 3 < positions.Count; i += 4)
			{
				indices.AddRange(new[] { i, i + 1, i + 2, i + 2, i + 1, i + 3 });
			}
		}

		/// <summary>
		/// The mesh of what was pushed; normals and coordinates only when one was pushed for every
		/// position.
		/// </summary>
		public static Mesh Pop()
		{
			var mesh = new Mesh();
			mesh.vertices = positions.ToArray();
			if (normals.Count == positions.Count)
				mesh.normals = normals.ToArray();
			if (coords1.Count == positions.Count)
				mesh.uv = coords1.ToArray();
			mesh.triangles = indices.ToArray();
			return mesh;
		}

		/// <summary>
		/// Drops what was pushed; with freeMemory the buffers give their memory back too.
		/// </summary>
		public static void Discard(bool freeMemory)
		{
			Clear();
			if (freeMemory)
			{
				positions.TrimExcess();
				normals.TrimExcess();
				coords1.TrimExcess();
				indices.TrimExcess();
			}
		}
	}
}
