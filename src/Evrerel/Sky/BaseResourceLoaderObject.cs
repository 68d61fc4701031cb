using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// The component on a surface that reads the surface's resources through LodResourceLoader and
	/// frees them.
	/// </summary>
	public abstract class BaseResourceLoaderObject : MonoBehaviour
	{
		/// <summary>
		/// Whether resources are in place for the surface to be shown.
		/// </summary>
		public abstract bool IsReady { get; }

		/// <summary>
		/// Starts reading what the surface needs now; called every frame while it is wanted.
		/// </summary>
		public abstract void LoadResources();

		public abstract void UnloadResources();
	}
}
