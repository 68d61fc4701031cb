// Stands in for the analytics service: events are written to the log instead of being sent.
using UnityEngine;

namespace Evrerel
{
	public static class Analytics
	{
		public static void LogEvent(string category, string action, string label, bool timed = false)
		{
			Debug.Log("Analytics: " + category + " / " + action + (label != null ? " / " + label : string.Empty) + (timed ? " (timed)" : string.Empty));
		}

		public static void LogEvent(string category, string action, bool timed)
		{
			LogEvent(category, action, null, timed);
		}
	}
}
