using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky.HiRes
{
	/// <summary>
	/// Draws a body in high detail: a child object per layer (the surface, the clouds) with a
	/// material of its own, whose textures are read at the detail level SetCommonDrawLayer sets,
	/// from HiRes/&lt;body&gt;/&lt;layer&gt;/&lt;texture&gt;_&lt;level&gt;. Layer objects are put on the draw layer, or on
	/// the render layer when it draws through a camera of its own (hasCamera).
	/// </summary>
	public class HDSurfaceImpl : MonoBehaviour
	{
		public readonly List<GameObject> layers = new List<GameObject>();
		public bool hasCamera;

		public Vector3 objectTransformPosition { get; set; }
		public Vector3D solarObjectPosition { get; set; }
		/// <summary>
		/// What the body's position loses in single precision; the shaders add it back.
		/// </summary>
		public Vector3D roundingCompensation
		{
			get { return _roundingCompensation; }
			set
			{
				_roundingCompensation = value;
				SetVector("_RoundingCompensation", (Vector3)value);
			}
		}

		string bodyName;
		int drawLayer;
		int renderLayer;
		readonly List<List<string>> layerTextures = new List<List<string>>();
		int level = -1;
		// Textures of the level still being read.
		int waiting;
		bool shouldRender;
		Vector3D _roundingCompensation;

		public bool ShouldRender
		{
			get { return shouldRender; }
			set
			{
				shouldRender = value;
				foreach (var layer in layers)
				{
					layer.layer = hasCamera ? renderLayer : drawLayer;
					layer.GetComponent<MeshRenderer>().enabled = value;
				}
			}
		}

		public bool IsReady
		{
			get { return level >= 0 && waiting == 0; }
		}

		public void Init(string bodyName, int drawLayer, int renderLayer)
		{
			this.bodyName = bodyName;
			this.drawLayer = drawLayer;
			this.renderLayer = renderLayer;
		}

		/// <summary>
		/// A layer drawn with shader, whose material takes the textures named; returns its index.
		/// </summary>
		public int AddLayer(List<string> textures, string shader, string layerName)
		{
			var layer = new GameObject(layerName);
			layer.transform.SetParent(transform, false);
			layer.AddComponent<MeshFilter>();
			layer.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find(shader));
			layers.Add(layer);
			layerTextures.Add(textures);
			level = -1;
			return layers.Count - 1;
		}

		/// <summary>
		/// Reads every layer's textures at the detail level.
		/// </summary>
		public void SetCommonDrawLayer(int level)
		{
			if (level == this.level)
				return;
			this.level = level;
			waiting = 0;
			for (int i = 0; i < layers.Count; i++)
			{
				var material = layers[i].GetComponent<MeshRenderer>().sharedMaterial;
				foreach (var texture in layerTextures[i])
				{
					string path = "HiRes/" + bodyName + "/" + layers[i].name + "/" + texture + "_";
					waiting++;
					var worker = LodResourceLoader.MainLoader.EnqueueLoadTextureAsync(path, level, x => TextureLoaded(material, texture, level, x), ResourceSourceType.Resources, this);
					if (worker.IsCompleted)
						TextureLoaded(material, texture, level, worker.LoadedResource);
				}
			}
		}

		/// <summary>
		/// A texture of an older level is dropped. The textures are big, so none stays cached: the
		/// material showing it is the only one to keep it.
		/// </summary>
		void TextureLoaded(Material material, string property, int level, LodResource<Texture> resource)
		{
			if (resource != null)
				LodResourceCache.Release(resource.key, this);
			if (level != this.level)
				return;
			if (resource != null)
				material.SetTexture(property, resource.Asset);
			waiting--;
		}

		public void SetAngleRotForLayer(float angle, int layer)
		{
			layers[layer].transform.localRotation = Quaternion.Euler(0.0f, angle, 0.0f);
		}

		public void SetColorForLayer(int layer, Color color)
		{
			layers[layer].GetComponent<MeshRenderer>().sharedMaterial.SetColor("_Color", color);
		}

		public void SetLightDir(Vector3 direction)
		{
			SetVector("_LightDir", direction);
		}

		/// <summary>
		/// The light direction packed into a colour, as the surface shader reads it.
		/// </summary>
		public void SetLightPos(Color light)
		{
			foreach (var layer in layers)
				layer.GetComponent<MeshRenderer>().sharedMaterial.SetColor("_LightPos", light);
		}

		public void SetShadow(float shadow)
		{
			SetVector("_ShadowIntensity", new Vector2(shadow, 1.0f - shadow));
		}

		void SetVector(string name, Vector4 value)
		{
			foreach (var layer in layers)
				layer.GetComponent<MeshRenderer>().sharedMaterial.SetVector(name, value);
		}
	}
}
