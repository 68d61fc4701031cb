// Stand-in for the Unity engine's Android Java interop (AndroidJavaObject/Class, AndroidJNI, AndroidJNIHelper): never reached on the desktop, every call into Java throws InvalidOperationException("not on Android").
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		protected readonly string className;

		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		internal static Exception NotOnAndroid() { return new InvalidOperationException("not on Android"); }

		public void Call(string methodName, params object[] args) { throw NotOnAndroid(); }
		public T Call<T>(string methodName, params object[] args) { throw NotOnAndroid(); }
		public void CallStatic(string methodName, params object[] args) { throw NotOnAndroid(); }
		public T CallStatic<T>(string methodName, params object[] args) { throw NotOnAndroid(); }
		public T GetStatic<T>(string fieldName) { throw NotOnAndroid(); }
		public IntPtr GetRawObject() { throw NotOnAndroid(); }
		public IntPtr GetRawClass() { throw NotOnAndroid(); }

		// No Java reference is held, so there is nothing to release.
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	// A JNI call argument (Unity's lower-case name).
#pragma warning disable CS8981
	public struct jvalue
	{
	}
#pragma warning restore CS8981

	public static class AndroidJNI
	{
		public static int AttachCurrentThread() { throw AndroidJavaObject.NotOnAndroid(); }
		public static int DetachCurrentThread() { throw AndroidJavaObject.NotOnAndroid(); }
		public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args) { throw AndroidJavaObject.NotOnAndroid(); }
	}

	public static class AndroidJNIHelper
	{
		public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature) { throw AndroidJavaObject.NotOnAndroid(); }
		public static jvalue[] CreateJNIArgArray(object[] args) { throw AndroidJavaObject.NotOnAndroid(); }
	}
}
