using UnityEngine;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// A rectangle of a material's texture (an icon of an atlas), in texture pixels from the top left.
	/// </summary>
	public class MaterialSubregion
	{
		public MaterialSubregion(Material material, Rect rect)
		{
			Material = material;
			Rect = rect;
		}

		public Material Material { get; private set; }

		public Rect Rect { get; private set; }
	}
}
