using System.Collections.Generic;
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The star field: the stars of the catalogue, brightest first, in layers by magnitude, one
	/// mesh per layer (the StarMesh objects below this one). Each star is a quad of four vertices
	/// at its position; uv holds the corner, uv2 the corner times the star's size in pixels. The
	/// first two layers draw every star at its own size, the fainter ones at the layer's scale.
	/// </summary>
	public abstract class StarsScript : MonoBehaviour
	{
		/// <summary>
		/// A star drawn smaller than this radius in pixels is not seen.
		/// </summary>
		public const float MinRadius = 0.5f;

		/// <summary>
		/// The faint end of each layer's magnitudes.
		/// </summary>
		static readonly float[] layerMagnitudes = { 1.5f, 3.5f, 5f, float.MaxValue };

		const int IndexBits = 14;

		public StarMesh[] stars;
		protected Mesh[] starMeshes;
		public int[] starCounts;

		/// <summary>
		/// Star id to its layer and index in it: layer &lt;&lt; 14 | index.
		/// </summary>
		protected Dictionary<int, int> bufferMap;

		List<Star>[] layerStars;

		protected virtual void Start()
		{
			stars = GetComponentsInChildren<StarMesh>(true);
			int layers = System.Math.Min(stars.Length, layerMagnitudes.Length);

			var sorted = new List<Star>();
			foreach (SkyObject obj in Objects.Instance.map[SkyObjectType.Star])
				sorted.Add((Star)obj);
			sorted.Sort((x, y) => x.magnitude.CompareTo(y.magnitude));

			layerStars = new List<Star>[stars.Length];
			for (int k = 0; k < stars.Length; k++)
				layerStars[k] = new List<Star>();
			int layer = 0;
			foreach (Star star in sorted)
			{
				while (layer < layers - 1 && (star.magnitude >= layerMagnitudes[layer] || layerStars[layer].Count == 1 << IndexBits))
					layer++;
				if (layerStars[layer].Count == 1 << IndexBits)
					break;
				layerStars[layer].Add(star);
			}

			starMeshes = new Mesh[stars.Length];
			starCounts = new int[stars.Length];
			bufferMap = new Dictionary<int, int>();
			for (int k = 0; k < stars.Length; k++)
			{
				starMeshes[k] = BuildMesh(stars[k].GetComponent<MeshFilter>().mesh, layerStars[k], k);
				starCounts[k] = layerStars[k].Count;
			}
		}

		Mesh BuildMesh(Mesh mesh, List<Star> list, int layer)
		{
			var vertices = new Vector3[list.Count * 4];
			var uv = new Vector2[list.Count * 4];
			var uv2 = new Vector2[list.Count * 4];
			var colors = new Color[list.Count * 4];
			var triangles = new int[list.Count * 6];
			for (int i = 0; i < list.Count; i++)
			{
				Star star = list[i];
				bufferMap[star.id] = layer << IndexBits | i;
				float size = star.MagnitudeIndex / 4f;
				for (int c = 0; c < 4; c++)
				{
					var corner = new Vector2(c < 2 ? -1 : 1, c % 2 == 0 ? -1 : 1);
					vertices[i * 4 + c] = (Vector3)star.realPosition;
					uv[i * 4 + c] = corner;
					uv2[i * 4 + c] = corner * size;
					colors[i * 4 + c] = star.color;
				}
				triangles[i * 6] = i * 4;
				triangles[i * 6 + 1] = i * 4 + 1;
				triangles[i * 6 + 2] = i * 4 + 2;
				triangles[i * 6 + 3] = i * 4 + 2;
				triangles[i * 6 + 4] = i * 4 + 1;
				triangles[i * 6 + 5] = i * 4 + 3;
			}
			mesh.vertices = vertices;
			mesh.uv = uv;
			mesh.uv2 = uv2;
			mesh.colors = colors;
			mesh.triangles = triangles;
			return mesh;
		}

		/// <summary>
		/// Sets the scale of the layers from firstLayer on, and their alpha: the magnitude
		/// setting (0..1) shows from the first layer alone to all of them, and the info panel
		/// fades them all.
		/// </summary>
		public void SetStarParameters(float scale, int firstLayer)
		{
			float visibleLayers = 1 + States.magnitude * (stars.Length - 1);
			for (int k = firstLayer; k < stars.Length; k++)
			{
				stars[k].scale = scale;
				stars[k].Alpha = Mathf.Clamp01(visibleLayers - k) * StarMesh.infoFade;
			}
		}

		/// <summary>
		/// Hands the layers' scale and alpha to their materials, then lets the subclass add its own
		/// parameters; a layer with nothing to show is switched off.
		/// </summary>
		protected void BaseUpdate()
		{
			for (int k = 0; k < stars.Length; k++)
			{
				bool visible = starCounts[k] > 0 && stars[k].Alpha > 0;
				if (stars[k].gameObject.activeSelf != visible)
					stars[k].gameObject.SetActive(visible);
				if (!visible)
					continue;
				Material material = stars[k].meshRenderer.material;
				material.SetFloat("_Scale", stars[k].scale);
				material.SetFloat("_Alpha", stars[k].Alpha);
				material.SetFloat("_MinRadius", MinRadius);
				SetAdditionalParams(stars[k]);
			}
		}

		protected virtual void Update()
		{
			BaseUpdate();
		}

		protected abstract void SetAdditionalParams(StarMesh who);

		/// <summary>
		/// The radius the first layers' shader draws for a star of this size in pixels: past
		/// MinRadius it grows with the square root, so the brightest stars do not swamp the sky.
		/// </summary>
		protected float FirstShaderRadius(float radius)
		{
			return MinRadius + Mathf.Sqrt(radius - MinRadius);
		}

		public SkyObject GetStar(int layer, int index)
		{
			return layerStars[layer][index];
		}
	}
}
