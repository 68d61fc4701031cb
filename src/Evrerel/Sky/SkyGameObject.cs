using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// The scene object that shows one sky object.
	/// </summary>
	public abstract class SkyGameObject : MonoBehaviour
	{
		static TransparentSorter sorter;

		public abstract SkyObject SkyObject { get; }

		/// <summary>
		/// The sorter of the camera that draws the sky, which orders the transparent bodies.
		/// </summary>
		protected TransparentSorter transparentSorter
		{
			get
			{
				if (sorter == null)
					sorter = FindObjectOfType<TransparentSorter>();
				return sorter;
			}
		}
	}
}
