using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Evrerel.Sky
{
	/// <summary>
	/// Reads a surface's mesh and material textures at the level of detail NeededLOD asks for:
	/// the mesh from meshPath/Mesh_&lt;lod&gt;, each texture N of textureNames from
	/// texturesPath/N_&lt;lod&gt; into the material's _NTex, and the textures materialTextureNameParams
	/// names (key N, path Name) into _NTex too. The level shown stays until the next one has fully
	/// arrived; then the old one is released.
	/// </summary>
	public class LodResourceLoaderObject : BaseResourceLoaderObject
	{
		public string meshPath;
		public ResourceSourceType meshType;
		public string texturesPath;
		public ResourceSourceType texturesType;
		public string[] textureNames = { "Main" };
		/// <summary>
		/// When set, the mesh fits every texture level, so it is shown as soon as it arrives.
		/// </summary>
		public bool meshAndMaterialAreNotSynced;

		public Func<int> NeededLOD;
		public Action<int> MaterialLoaded;
		public Func<int, Dictionary<string, LodMaterialTextureLoadParams>> materialTextureNameParams;

		class Level
		{
			public int lod;
			// Requests not answered yet, plus one while they are being made.
			public int waiting = 1;
			public Mesh mesh;
			public readonly Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
			public readonly List<string> keys = new List<string>();
		}

		Level shown;
		Level loading;

		public override bool IsReady
		{
			get { return shown != null; }
		}

		public override void LoadResources()
		{
			int lod = NeededLOD();
			if (shown != null && shown.lod == lod)
			{
				Release(loading);
				loading = null;
				return;
			}
			if (loading != null && loading.lod == lod)
				return;

			Release(loading);
			var level = loading = new Level { lod = lod };
			var loader = LodResourceLoader.MainLoader;
			Await<Mesh>(level, x => loader.EnqueueLoadMeshAsync(Path.Combine(meshPath, "Mesh_"), lod, x, meshType, this), mesh =>
			{
				level.mesh = mesh;
				if (meshAndMaterialAreNotSynced)
					GetComponent<MeshFilter>().sharedMesh = mesh;
			});
			foreach (var name in textureNames)
			{
				string property = "_" + name + "Tex";
				Await<Texture>(level, x => loader.EnqueueLoadTextureAsync(Path.Combine(texturesPath, name + "_"), lod, x, texturesType, this), texture => level.textures[property] = texture);
			}
			if (materialTextureNameParams != null)
			{
				foreach (var pair in materialTextureNameParams(lod))
				{
					string property = "_" + pair.Key + "Tex";
					Await<Texture>(level, x => loader.EnqueueLoadTextureAsync(pair.Value.Name, null, x, texturesType, this), texture => level.textures[property] = texture);
				}
			}
			Arrived(level);
		}

		/// <summary>
		/// Makes one request of level; a missing asset counts as arrived, with nothing to use.
		/// </summary>
		void Await<T>(Level level, Func<Action<LodResource<T>>, LodResourceLoader.Worker<T>> request, Action<T> use) where T : Object
		{
			level.waiting++;
			Action<LodResource<T>> arrived = resource =>
			{
				if (level != loading)
				{
					if (resource != null)
						LodResourceCache.Release(resource.key, this);
					return;
				}
				if (resource != null)
				{
					level.keys.Add(resource.key);
					use(resource.Asset);
				}
				Arrived(level);
			};
			var worker = request(arrived);
			if (worker.IsCompleted)
				arrived(worker.LoadedResource);
		}

		void Arrived(Level level)
		{
			if (--level.waiting > 0)
				return;
			if (level.mesh != null)
				GetComponent<MeshFilter>().sharedMesh = level.mesh;
			var material = GetComponent<MeshRenderer>().material;
			foreach (var texture in level.textures)
				material.SetTexture(texture.Key, texture.Value);
			Release(shown);
			shown = level;
			loading = null;
			if (MaterialLoaded != null)
				MaterialLoaded(level.lod);
		}

		void Release(Level level)
		{
			if (level == null)
				return;
			foreach (var key in level.keys)
				LodResourceCache.Release(key, this);
		}

		public override void UnloadResources()
		{
			Release(loading);
			loading = null;
			if (shown == null)
				return;
			Release(shown);
			GetComponent<MeshFilter>().sharedMesh = null;
			var material = GetComponent<MeshRenderer>().sharedMaterial;
			foreach (var property in shown.textures.Keys)
				material.SetTexture(property, null);
			shown = null;
		}
	}
}
