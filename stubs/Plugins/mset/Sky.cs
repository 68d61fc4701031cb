// Stands in for the Marmoset Skyshop sky component: it carries no lighting data here.
using UnityEngine;

namespace mset
{
	public class Sky : MonoBehaviour
	{
	}
}
