using System;

namespace Evrerel.Astro.DL
{
	public static class Paths
	{
		/// <summary>
		/// The couch server that holds the online asteroid and comet elements: this machine's server
		/// (stubs/servers) unless the environment variable COUCH_SERVER_URL names another.
		/// </summary>
		public static string CouchServerURL = Environment.GetEnvironmentVariable("COUCH_SERVER_URL") ?? "http://localhost:8765";
	}
}
