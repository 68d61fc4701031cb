using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// A mesh of the star field with the scale and alpha its stars are drawn with. infoFade is the
	/// stars' fade for the info panel, as BaseSurface's is the bodies'.
	/// </summary>
	public class StarMesh : MonoBehaviour
	{
		public static float infoFade = 1.0f;

		public float scale = 1.0f;
		public float Alpha = 1.0f;

		public MeshRenderer meshRenderer
		{
			get { return GetComponent<MeshRenderer>(); }
		}
	}
}
