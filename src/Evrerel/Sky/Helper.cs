using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Evrerel.Sky
{
	/// <summary>
	/// Small helpers of the surfaces: materials and textures made at run time, safe arithmetic,
	/// atmosphere values, and walks over a model's hierarchy.
	/// </summary>
	public static class Helper
	{
		public static void SetKeywords(this Material material, List<string> keywordsOn, List<string> keywordsOff)
		{
			foreach (var keyword in keywordsOn)
				material.EnableKeyword(keyword);
			foreach (var keyword in keywordsOff)
				material.DisableKeyword(keyword);
		}

		public static Material CreateTempMaterial(string shaderName)
		{
			var material = new Material(Shader.Find(shaderName));
			material.name = shaderName;
			return material;
		}

		/// <summary>
		/// A texture made at run time: linear, its colours are not sRGB; dontSave, it is not saved
		/// with the scene nor unloaded with it.
		/// </summary>
		public static Texture2D CreateTempTexture2D(int width, int height, TextureFormat format, bool mipmap, bool linear, bool dontSave)
		{
			var texture = new Texture2D(width, height, format, mipmap, linear);
			if (dontSave)
				texture.hideFlags = HideFlags.DontSave;
			return texture;
		}

		public static void Destroy(Object obj)
		{
			if (obj != null)
				Object.Destroy(obj);
		}

		public static T GetOrAddComponent<T>(GameObject gameObject) where T : Component
		{
			var component = gameObject.GetComponent<T>();
			return component != null ? component : gameObject.AddComponent<T>();
		}

		/// <summary>
		/// The material is added to the renderer's materials, once.
		/// </summary>
		public static void AddMaterial(MeshRenderer renderer, Material material)
		{
			var materials = new List<Material>(renderer.sharedMaterials);
			if (materials.Contains(material))
				return;
			materials.Add(material);
			renderer.sharedMaterials = materials.ToArray();
		}

		/// <summary>
		/// Random numbers from here on repeat for the same seed.
		/// </summary>
		public static void BeginRandomSeed(int seed)
		{
			UnityEngine.Random.InitState(seed);
		}

		// Zero when b is zero.
		public static float Divide(float a, float b)
		{
			return b != 0.0f ? a / b : 0.0f;
		}

		// Zero for zero.
		public static float Reciprocal(float a)
		{
			return a != 0.0f ? 1.0f / a : 0.0f;
		}

		public static bool Zero(this float value)
		{
			return value == 0.0f;
		}

		public static Color Brighten(Color color, float brightness)
		{
			return new Color(color.r * brightness, color.g * brightness, color.b * brightness, color.a);
		}

		public static Matrix4x4 Scaling(float scale)
		{
			return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * scale);
		}

		/// <summary>
		/// For a viewer at distance from the centre of a ground sphere inside a sky sphere, the
		/// lengths of atmosphere on the view that grazes the ground: up to the grazing point, and
		/// through the whole atmosphere.
		/// </summary>
		public static void CalculateAtmosphereThicknessAtHorizon(float groundRadius, float skyRadius, float distance, out float groundThickness, out float skyThickness)
		{
			float groundRadius2 = groundRadius * groundRadius;
			float beyond = Mathf.Sqrt(Mathf.Max(0.0f, skyRadius * skyRadius - groundRadius2));
			groundThickness = Mathf.Min(beyond, Mathf.Sqrt(Mathf.Max(0.0f, distance * distance - groundRadius2)));
			skyThickness = groundThickness + beyond;
		}

		/// <summary>
		/// Mie scattering as a Henyey-Greenstein phase: sharpness s gives the asymmetry
		/// g = 1 - 10^-s; the shader takes (2g, 1 - g², 1 + g², strength) as _Mie.
		/// </summary>
		public static void WriteMie(float sharpness, float strength, Material material)
		{
			float g = 1.0f - Mathf.Pow(10.0f, -sharpness);
			material.SetVector("_Mie", new Vector4(2.0f * g, 1.0f - g * g, 1.0f + g * g, strength));
		}

		/// <summary>
		/// Rayleigh scattering: the strength of its phase 3/4 (1 + cos²θ), as _Rayleigh.
		/// </summary>
		public static void WriteRayleigh(float strength, Material material)
		{
			material.SetFloat("_Rayleigh", strength);
		}

		// The walks of Utils, in the extension form the surfaces call them in.
		public static void UpdateMaterialRecursively(this Transform transform, Action<Material> update)
		{
			Utils.UpdateMaterialRecursively(transform, update);
		}

		/// <summary>
		/// As UpdateMaterialRecursively, on the shared materials, so every user of them changes.
		/// </summary>
		public static void UpdateSharedMaterialRecursively(this Transform transform, Action<Material> update)
		{
			var renderer = transform.GetComponent<Renderer>();
			if (renderer != null)
			{
				foreach (var material in renderer.sharedMaterials)
					update(material);
			}
			foreach (Transform child in transform)
				UpdateSharedMaterialRecursively(child, update);
		}

		public static void SetLayerRecursively(this GameObject gameObject, int layer)
		{
			Utils.SetLayerRecursively(gameObject, layer);
		}

		public static Transform FindChildRecursively(this Transform transform, string name)
		{
			return Utils.FindChildRecursively(transform, name);
		}
	}
}
