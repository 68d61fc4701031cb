/*
 * Wraps the Flurry Android analytics SDK through Unity's JNI bridge as a lazily created singleton.
 * Methods forward to static Java methods on one cached FlurryAgent class reference and fetch the
 * current Unity activity where the Java call needs it. Event parameters are copied from a C#
 * dictionary into a new java.util.HashMap on each call. onError rebuilds a .NET exception's stack
 * as a Java Throwable. Dispose releases the cached class reference.
 */
using System;
using UnityEngine;
using System.Diagnostics;
using System.Collections.Generic;

public class FlurryAgent : IDisposable
{
	private static FlurryAgent _instance;
	/// <summary>
	/// Created once per instance and reused by every call until Dispose.
	/// </summary>
	private AndroidJavaClass cls_FlurryAgent = new AndroidJavaClass("com.flurry.android.FlurryAgent");

	public static FlurryAgent Instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = new FlurryAgent();
			}
			return _instance;
		}
	}

    /// <summary>
    /// Configures a builder for logging and uncaught-exception capture, builds it with the activity
    /// and API key, and then starts the session. The version name is sent only when appVersion is
    /// non-empty.
    /// </summary>
    public void onStartSession(string apiKey, string appVersion = null)
	{
		using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
			using (AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
            {
				using (AndroidJavaObject jo = new AndroidJavaObject("com.flurry.android.FlurryAgent$Builder"))
				{
					jo.Call<AndroidJavaObject>("withLogEnabled", new object[] {true});
					jo.Call<AndroidJavaObject>("withCaptureUncaughtExceptions", new object[] {true});
					jo.Call("build", new object[] {obj_Activity, apiKey});
                    if(!string.IsNullOrEmpty(appVersion))
						cls_FlurryAgent.CallStatic("setVersionName", new object[] {appVersion});
					cls_FlurryAgent.CallStatic("onStartSession", new object[]{obj_Activity});
				}
            }
        }
    }

    public void onEndSession()
	{
		using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		{
			using (AndroidJavaObject obj_Activity = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				cls_FlurryAgent.CallStatic("onEndSession", new object[]{obj_Activity});
			}
		}
    }
	
	/// <summary>
	/// Logs a plain event with no parameters.
	/// </summary>
	public void logEvent(string eventId) 
	{
		cls_FlurryAgent.CallStatic<AndroidJavaObject>("logEvent", new object[]{eventId});
	}

	/// <summary>
	/// Attaches the calling thread to the JVM before any Java objects are built and detaches it at
	/// the end. Each managed stack frame becomes one java.lang.StackTraceElement.
	/// </summary>
	public void onError(string errorId, string message, System.Exception exception)
	{
		// must be called for android threads
		AndroidJNI.AttachCurrentThread();

		StackTrace t_StackTrace = new StackTrace(exception);
		AndroidJavaObject[] arr_StackTraceElement = new AndroidJavaObject[t_StackTrace.FrameCount];
		for (int i = 0; i < t_StackTrace.FrameCount; i++)
		{
			StackFrame frame = t_StackTrace.GetFrame(i);
			string fileName = frame.GetFileName();
			int lineNumber = frame.GetFileLineNumber();
			var method = frame.GetMethod();
			string className = method.DeclaringType.Name;
			string methodName = method.Name;



			// When file info is missing, GetFileLineNumber yields 0, which would otherwise reach
			// Java as if it were a real line.
			if (fileName == null)
			{
				// (Unknown Source) -> -2
				lineNumber = -2;
			}

			arr_StackTraceElement[i] = new AndroidJavaObject("java.lang.StackTraceElement",
				className, methodName, fileName, lineNumber);
		}
		// The Throwable carries only the exception message. Its Java stack is then replaced with
		// the converted managed frames.
		using (AndroidJavaObject obj_Exception = new AndroidJavaObject("java.lang.Throwable", exception.Message) )
		{
			obj_Exception.Call("setStackTrace", new object[]{arr_StackTraceElement});
			cls_FlurryAgent.CallStatic("onError", errorId, message, obj_Exception);
		}

		AndroidJNI.DetachCurrentThread();
	}

	public void onPageView()
	{
		cls_FlurryAgent.CallStatic("onPageView");
    }

	public void setUserID(string userId)
	{
		cls_FlurryAgent.CallStatic("setUserID", userId);
    }

    public void setAge(int age)
    {
		cls_FlurryAgent.CallStatic("setAge", age);
    }

    public void setReportLocation(bool reportLocation)
    {
		cls_FlurryAgent.CallStatic("setReportLocation", reportLocation);
    }

	/// <summary>
	/// Looks up HashMap.put once per map and reuses one two-slot argument array for every entry.
	/// Each key and value is wrapped as a java.lang.String and released right after the put. An
	/// empty dictionary leaves the map empty, and a null dictionary throws at the foreach.
	/// </summary>
	private void FillHashMap(AndroidJavaObject obj_HashMap, Dictionary<string, string> parameters)
    {
		IntPtr methodID_HashMap_put = AndroidJNIHelper.GetMethodID(obj_HashMap.GetRawClass(),
            "put", "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");

        object[] args = new object[2];
        foreach (KeyValuePair<String, String> kvp in parameters)
        {
            using (AndroidJavaObject k = new AndroidJavaObject("java.lang.String", kvp.Key))
            {
                using (AndroidJavaObject v = new AndroidJavaObject("java.lang.String", kvp.Value))
                {
                    args[0] = k;
                    args[1] = v;
					AndroidJNI.CallObjectMethod(obj_HashMap.GetRawObject(), methodID_HashMap_put, AndroidJNIHelper.CreateJNIArgArray(args));
                }
            }
        }
    }

	public void logEvent(string eventId, Dictionary<string, string> parameters)
    {
		using (AndroidJavaObject obj_HashMap = new AndroidJavaObject("java.util.HashMap"))
        {
			FillHashMap(obj_HashMap, parameters);
			cls_FlurryAgent.CallStatic<AndroidJavaObject>("logEvent", eventId, obj_HashMap);
        }
    }

	/// <summary>
	/// The trailing true makes Flurry treat this as a timed event. The timed event is closed by
	/// endLogEvent with the same eventId.
	/// </summary>
	public void beginLogEvent(string eventId, Dictionary<string, string> parameters)
    {
		using (AndroidJavaObject obj_HashMap = new AndroidJavaObject("java.util.HashMap"))
        {
			FillHashMap(obj_HashMap, parameters);
			cls_FlurryAgent.CallStatic<AndroidJavaObject>("logEvent", eventId, obj_HashMap, true);
        }
    }

	/// <summary>
	/// Ends the timed event started by beginLogEvent, sending a fresh parameter map.
	/// </summary>
	public void endLogEvent(string eventId, Dictionary<string, string> parameters) 
	{
		using (AndroidJavaObject obj_HashMap = new AndroidJavaObject("java.util.HashMap"))
		{
			FillHashMap(obj_HashMap, parameters);
			cls_FlurryAgent.CallStatic<AndroidJavaObject>("endTimedEvent", eventId, obj_HashMap);
		}
	}

	public void Dispose()
	{
		cls_FlurryAgent.Dispose();
	}
}
