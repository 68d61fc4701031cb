using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
	/// <summary>
	/// A line through points given in scene coordinates, built like a trajectory line (LineMesh)
	/// but with no path behind it; the comet tail uses it.
	/// </summary>
	public class PlainLineMesh : MonoBehaviour
	{
		Mesh mesh;

		void Awake()
		{
			mesh = GetComponent<MeshFilter>().mesh;
		}

		/// <summary>
		/// Builds the line through points[from] .. points[from + count - 1] and places it at
		/// current, unrotated and unscaled whatever its parent is.
		/// </summary>
		public void GenerateMesh(SortedDictionary<int, Vector3D> points, int from, int count, Vector3D current)
		{
			var local = new Vector3[count];
			for (int k = 0; k < count; k++)
			{
				local[k] = (Vector3)(points[from + k] - current);
			}
			LineMesh.FillMesh(mesh, local);

			transform.position = (Vector3)current;
			transform.rotation = Quaternion.identity;
			Vector3 parentScale = transform.parent == null ? Vector3.one : transform.parent.lossyScale;
			transform.localScale = new Vector3(1 / parentScale.x, 1 / parentScale.y, 1 / parentScale.z);
		}
	}
}
