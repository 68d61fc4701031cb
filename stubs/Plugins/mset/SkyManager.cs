// Stands in for the Marmoset Skyshop sky manager: it keeps the sky assigned as the global one.
using UnityEngine;

namespace mset
{
	public class SkyManager : MonoBehaviour
	{
		public Sky GlobalSky { get; set; }
	}
}
