/*
 * Turns a list of points into a line mesh with one four-vertex quad per point. Every vertex of a
 * quad holds the same point, the previous and next points ride in the normal and tangent, and uv
 * holds a ±1 corner for the shader. Awake creates the renderer, the filter and a fresh mesh.
 * GenerateMesh then reuses its buffers: vertex and uv arrays are reallocated only for a larger
 * count, while colors and triangles are rebuilt whenever the count changes.
 */
using UnityEngine;
using Evrerel;
using Evrerel.MathLib;
using Evrerel.Sky;

[AddComponentMenu("Mesh/StaticLine")]
public class StaticLine : MonoBehaviour
{
	public Material material;
	public float lineWidth = 10f;
	public Color[] lineColors = new[] {Color.white, Color.red};
	public bool cyclic = true;

	protected MeshFilter meshFilter;
	public MeshRenderer meshRenderer;
	protected Vector3[] vertices;
	protected Vector3[] normals;
	protected Vector4[] tangents;
	protected Vector2[] uv;
	protected Color[] colors;
	protected int[] indices;

	public float? infoFade;

	protected virtual void GenerateMesh(Vector3[] pos)
	{
		// Null or empty input leaves the previous mesh untouched.
		if(pos == null || pos.Length == 0)
			return;
		int length = pos.Length;

		// Buffers only grow; with fewer points the arrays keep their larger size, and the whole
		// arrays are assigned to the mesh.
		if (vertices == null || 4 * length > vertices.Length)
		{
			vertices = new Vector3[4 * length];
			normals = new Vector3[4 * length];
			tangents = new Vector4[4 * length];
		}

		//fill vertices
		for (int i = 0; i != length; i++)
		{
			Vector3 pp = pos [i];
			vertices [i * 4 + 0] = pp;
			vertices [i * 4 + 1] = pp;
			vertices [i * 4 + 2] = pp;
			vertices [i * 4 + 3] = pp;
		}

		// With a single point, normals and tangents keep their earlier contents.
		if (length > 1)
		{
			// The neighbour beyond each end either wraps around for a cyclic line or mirrors the
			// adjacent point; points (0,0,0),(1,0,0) give a virtual previous point (-1,0,0).
			Vector3 vPrev = cyclic ? vertices [(length - 1) * 4] : 2 * vertices [0] - vertices[1 * 4];
			Vector3 vNext = cyclic ? vertices [0] : 2 * vertices [(length - 1) * 4] - vertices[(length - 2) * 4];
			for (int i = 0; i != length; i++)
			{
				//prev
				Vector3 normal = i > 0 ? vertices [i * 4 - 4] : vPrev;
				normals [i * 4 + 0] = normal;
				normals [i * 4 + 1] = normal;
				normals [i * 4 + 2] = normal;
				normals [i * 4 + 3] = normal;

				//next
				Vector4 tangent = (Vector4)(i < length - 1 ? vertices [i * 4 + 4] : vNext);
				// w marks the ends of an open line: 1 at the first point, -1 at the last, and 0
				// elsewhere and on cyclic lines.
				tangent.w = cyclic || (i > 0 && i < length - 1) ? 0 : i == 0 ? 1f : -1f;
				tangents [i * 4 + 0] = tangent;
				tangents [i * 4 + 1] = tangent;
				tangents [i * 4 + 2] = tangent;
				tangents [i * 4 + 3] = tangent;
			}
		}

		meshFilter.mesh.vertices = vertices;
		meshFilter.mesh.normals = normals;
		meshFilter.mesh.tangents = tangents;

		// Colours cycle through lineColors by point index, so two colours alternate between
		// points.
		if (colors == null || 4 * pos.Length != colors.Length)
		{
			if (colors == null || 4 * pos.Length > colors.Length)
				colors = new Color[4 * pos.Length];
			for (int i = 0; i != length; i++)
			{
				Color col = lineColors[i % lineColors.Length];
				colors [i * 4 + 0] = col;
				colors [i * 4 + 1] = col;
				colors [i * 4 + 2] = col;
				colors [i * 4 + 3] = col;
			}
			meshFilter.mesh.colors = colors;
		}

		// Corners are (-1,-1), (-1,1), (1,-1), (1,1), refilled only when the buffer must grow.
		if (uv == null || 4 * pos.Length > uv.Length)
		{
			uv = new Vector2[4 * pos.Length];
			for (int i = 0; i < length; i++) {
				uv [i * 4 + 0] = new Vector2 (-1f, -1f);
				uv [i * 4 + 1] = new Vector2 (-1f, 1f);
				uv [i * 4 + 2] = new Vector2 (1f, -1f);
				uv [i * 4 + 3] = new Vector2 (1f, 1f);
			}
			meshFilter.mesh.uv = uv;
		}

		// Assigning triangles makes Unity recalculate bounds, so the else branch recalculates them
		// explicitly when the indices are reused.
		if (indices == null || 6 * pos.Length != indices.Length)
		{
			indices = new int[6 * pos.Length];
			for (int i = 0; i != length; i++)
			{
				indices[6 * i] = 4 * i;
				indices[6 * i + 1] = 4 * i + 1;
				indices[6 * i + 2] = 4 * i + 2;
				indices[6 * i + 3] = 4 * i + 2;
				indices[6 * i + 4] = 4 * i + 1;
				indices[6 * i + 5] = 4 * i + 3;
			}

			meshFilter.mesh.triangles = indices;
		}
		else
		{
			meshFilter.mesh.RecalculateBounds();
		}
	}

	protected virtual void Awake()
	{
		meshRenderer = gameObject.GetComponent<MeshRenderer>();
		if (meshRenderer == null)
			meshRenderer = gameObject.AddComponent<MeshRenderer>();
		// Assigned as the shared material, so a subclass that edits sharedMaterial changes it for
		// every renderer using it.
		meshRenderer.sharedMaterial = material;
		meshFilter = gameObject.GetComponent<MeshFilter>();
		if (meshFilter == null)
			meshFilter = gameObject.AddComponent<MeshFilter>();
		// Each instance gets its own mesh, so lines never share geometry.
		meshFilter.mesh = new Mesh();
	}
}
