using System;
using UnityEngine;

/// <summary>
/// The one shared instance of T, made on first use: for a component, the one in the scene or a new
/// object carrying it; for a plain class, a new T. A destroyed component counts as none.
/// </summary>
public static class Singleton<T> where T : class
{
	static T instance;

	public static bool HasInstance
	{
		get
		{
			UnityEngine.Object unityObject = instance as UnityEngine.Object;
			return ReferenceEquals(unityObject, null) ? instance != null : unityObject != null;
		}
	}

	public static T Instance
	{
		get
		{
			if (!HasInstance)
			{
				if (typeof(Component).IsAssignableFrom(typeof(T)))
				{
					// Through the generic engine calls, since T is only known to be a class here.
					instance = (T)typeof(UnityEngine.Object).GetMethod("FindObjectOfType").MakeGenericMethod(typeof(T)).Invoke(null, null);
					if (!HasInstance)
					{
						GameObject go = new GameObject(typeof(T).Name);
						instance = (T)typeof(GameObject).GetMethod("AddComponent", Type.EmptyTypes).MakeGenericMethod(typeof(T)).Invoke(go, null);
					}
				}
				else
				{
					instance = (T)Activator.CreateInstance(typeof(T), true);
				}
			}
			return instance;
		}
	}
}
