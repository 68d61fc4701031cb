using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// The prominences of a star model: one material for all of them, with their colour and the
	/// size of each prominence.
	/// </summary>
	public class ProManager : MonoBehaviour
	{
		public Material material
		{
			get { return GetComponent<MeshRenderer>().sharedMaterial; }
		}

		public Color color
		{
			get { return material.color; }
			set { material.color = value; }
		}

		public float ItemsScale
		{
			get { return itemsScale; }
			set
			{
				itemsScale = value;
				material.SetFloat("_ItemsScale", value);
			}
		}

		float itemsScale = 1.0f;
	}
}
