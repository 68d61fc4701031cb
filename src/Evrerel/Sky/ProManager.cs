using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// The prominences of a star model, drawn with one material of this model's own: their colour
	/// and the size of each prominence.
	/// </summary>
	public class ProManager : MonoBehaviour
	{
		public Material material
		{
			get { return GetComponent<MeshRenderer>().material; }
		}

		public Color color
		{
			set { material.color = value; }
		}

		public float ItemsScale
		{
			set { material.SetFloat("_ItemsScale", value); }
		}
	}
}
