using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// An asset handed out by LodResourceLoader. The cache keeps it under key until its last user
	/// releases it.
	/// </summary>
	public class LodResource<T> where T : Object
	{
		internal readonly string key;

		public T Asset { get; private set; }

		internal LodResource(string key, T asset)
		{
			this.key = key;
			Asset = asset;
		}
	}
}
