using UnityEngine;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The program's start: the one object the player creates. It loads the settings on Awake.
	/// </summary>
	public class SkyCore : MonoBehaviour
	{
		void Awake()
		{
			States.Load();
		}
	}
}
