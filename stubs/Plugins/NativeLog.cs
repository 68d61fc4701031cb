// Stands in for the device's native log: messages go to the console.
using UnityEngine;

public static class NativeLog
{
	public static void Log(string message)
	{
		Debug.Log(message);
	}
}
