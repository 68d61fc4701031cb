// Stand-in for the Unity engine's Object: the base of engine objects, with Unity's null test for destroyed ones.
using System;

namespace UnityEngine
{
	public class Object
	{
		static int lastInstanceId;

		int instanceId;
		string objectName;
		internal bool destroyed;

		// Kept as set; nothing is saved or unloaded with a scene here.
		public HideFlags hideFlags { get; set; }

		public string name
		{
			get { return this is Component component ? component.gameObject.name : objectName; }
			set
			{
				if (this is Component component)
					component.gameObject.name = value;
				else
					objectName = value;
			}
		}

		public int GetInstanceID()
		{
			if (instanceId == 0)
				instanceId = System.Threading.Interlocked.Increment(ref lastInstanceId);
			return instanceId;
		}

		// A destroyed object compares equal to null and tests false, as in Unity.
		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }

		public override int GetHashCode() { return GetInstanceID(); }

		// A copy of a game object (its whole hierarchy), of a component (with its game object) or of an asset.
		public static Object Instantiate(Object original)
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			return ObjectCopier.Copy(original);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		// Destroyed at the end of the frame, as in Unity.
		public static void Destroy(Object obj)
		{
			if (!IsNull(obj))
				EngineLoop.DestroyLater(obj);
		}

		// Unity's older name for Destroy.
		public static void DestroyObject(Object obj)
		{
			Destroy(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!IsNull(obj))
				EngineLoop.DestroyNow(obj);
		}

		// The stand-in has one scene that is never unloaded, so every object already outlives scene loads.
		public static void DontDestroyOnLoad(Object target)
		{
		}

		// The first component of type T on an active game object.
		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in EngineLoop.Objects)
			{
				if (!go.activeInHierarchy)
					continue;
				foreach (Component component in go.components)
					if (component is T found)
						return found;
			}
			return null;
		}
	}

	public enum HideFlags
	{
		None = 0,
		DontSave = 52
	}
}
