using UnityEngine;

namespace Evrerel.Network
{
	public static class Reachability
	{
		/// <summary>
		/// Whether the network can be reached, as the platform reports it.
		/// </summary>
		public static NetworkReachability NetworkReachability
		{
			get { return Application.internetReachability; }
		}
	}
}
