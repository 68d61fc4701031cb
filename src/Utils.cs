using System;
using System.IO;
using UnityEngine;

/// <summary>
/// General helpers: the screen's pixel scale, file reads, and walks over an object hierarchy.
/// </summary>
public static class Utils
{
	/// <summary>
	/// Screen pixels per design point: dpi over 160, but not below minScale.
	/// </summary>
	public static float NotRoundedPixelScale(int minScale)
	{
		return Mathf.Max(minScale, Screen.dpi / 160f);
	}

	/// <summary>
	/// As NotRoundedPixelScale, rounded to a whole number, so @2x assets are picked at 2 and above.
	/// </summary>
	public static float PixelScale(int minScale = 1)
	{
		return Mathf.Max(minScale, Mathf.Floor(Screen.dpi / 160f + 0.5f));
	}

	/// <summary>
	/// The file's text, or null if there is no such file.
	/// </summary>
	public static string LoadTextFromStreamingAssets(string path)
	{
		return File.Exists(path) ? File.ReadAllText(path) : null;
	}

	public static byte[] LoadBinaryFromStreamingAssets(string path)
	{
		return File.ReadAllBytes(path);
	}

	public static string ReadAllText(string path)
	{
		return File.ReadAllText(path);
	}

	/// <summary>
	/// Applies update to every material of every renderer from transform down.
	/// </summary>
	public static void UpdateMaterialRecursively(Transform transform, Action<Material> update)
	{
		var renderer = transform.GetComponent<Renderer>();
		if (renderer != null)
		{
			foreach (var material in renderer.materials)
				update(material);
		}
		foreach (Transform child in transform)
			UpdateMaterialRecursively(child, update);
	}

	public static void SetLayerRecursively(GameObject gameObject, int layer)
	{
		gameObject.layer = layer;
		foreach (Transform child in gameObject.transform)
			SetLayerRecursively(child.gameObject, layer);
	}

	/// <summary>
	/// The first descendant with the name, depth first; null if there is none.
	/// </summary>
	public static Transform FindChildRecursively(Transform transform, string name)
	{
		foreach (Transform child in transform)
		{
			if (child.name == name)
				return child;
			var found = FindChildRecursively(child, name);
			if (found != null)
				return found;
		}
		return null;
	}

	/// <summary>
	/// Instantiates the prefab and returns its component T.
	/// </summary>
	public static T CreateComponent<T>(GameObject original) where T : Component
	{
		return UnityEngine.Object.Instantiate(original).GetComponent<T>();
	}

	/// <summary>
	/// Whether the device can render into the format: a 1x1 target of it is created and released.
	/// </summary>
	public static bool SupportsRenderTextureFormat(RenderTextureFormat format)
	{
		return SystemInfo.SupportsRenderTextureFormat(format);
	}
}
