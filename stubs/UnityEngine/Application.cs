// Stand-in for the Unity engine's Application: the data folders (next to the build output and under the temp folder), the platform and OpenURL.
using System;
using System.IO;
using System.Net.NetworkInformation;

namespace UnityEngine
{
	public static class Application
	{
		public static string productName { get { return "Solar System"; } }

		// The Assets folder copied next to the build output.
		public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Assets"); } }

		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		// UNITY_PERSISTENT_DATA_PATH names another folder.
		public static string persistentDataPath { get { return Folder("UNITY_PERSISTENT_DATA_PATH", "persistentData"); } }

		// UNITY_TEMPORARY_CACHE_PATH names another folder.
		public static string temporaryCachePath { get { return Folder("UNITY_TEMPORARY_CACHE_PATH", "cache"); } }

		static string Folder(string variable, string name)
		{
			string path = Environment.GetEnvironmentVariable(variable);
			if (string.IsNullOrEmpty(path))
				path = Path.Combine(Path.GetTempPath(), "unity-standin", name);
			Directory.CreateDirectory(path);
			return path;
		}

		// A desktop player of the system it runs on.
		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows())
					return RuntimePlatform.WindowsPlayer;
				return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
			}
		}

		public static NetworkReachability internetReachability
		{
			get { return NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable; }
		}

		// No browser is opened; the address is logged.
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		LinuxPlayer = 13
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaLocalAreaNetwork = 2
	}
}
