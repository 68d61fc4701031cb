using System;
using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// Reads a surface's model, a prefab at sourcePath (followed by the level NeededLOD asks for,
	/// when it is set), and shows an instance of it under this object. The instance shown stays
	/// until the next level's has arrived.
	/// </summary>
	public class PrefabResourceLoaderObject : BaseResourceLoaderObject
	{
		public string sourcePath;
		public ResourceSourceType sourceType;

		public Func<int> NeededLOD;
		public Action<int> LoadingComplete;

		public GameObject lodGameObject { get; private set; }

		class Level
		{
			public int lod;
			public string key;
		}

		Level shown;
		// A level whose prefab is missing stays here, so it is not asked for again.
		Level loading;

		public override bool IsReady
		{
			get { return shown != null; }
		}

		public override void LoadResources()
		{
			int? lod = NeededLOD == null ? (int?)null : NeededLOD();
			int number = lod ?? 0;
			if (shown != null && shown.lod == number)
			{
				loading = null;
				return;
			}
			if (loading != null && loading.lod == number)
				return;

			var level = loading = new Level { lod = number };
			Action<LodResource<GameObject>> arrived = resource =>
			{
				if (resource == null)
					return;
				if (level != loading)
				{
					LodResourceCache.Release(resource.key, this);
					return;
				}
				level.key = resource.key;
				var instance = Instantiate(resource.Asset);
				instance.transform.SetParent(transform, false);
				Hide();
				lodGameObject = instance;
				shown = level;
				loading = null;
				if (LoadingComplete != null)
					LoadingComplete(number);
			};
			var worker = LodResourceLoader.MainLoader.EnqueueLoadGameObjectAsync(sourcePath, lod, arrived, sourceType, this);
			if (worker.IsCompleted)
				arrived(worker.LoadedResource);
		}

		void Hide()
		{
			if (shown == null)
				return;
			Destroy(lodGameObject);
			LodResourceCache.Release(shown.key, this);
			lodGameObject = null;
			shown = null;
		}

		public override void UnloadResources()
		{
			loading = null;
			Hide();
		}
	}
}
