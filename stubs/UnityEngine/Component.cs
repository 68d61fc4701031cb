// Stand-in for the Unity engine's Component: a part of a GameObject.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		GameObject owner;

		internal void Attach(GameObject go)
		{
			owner = go;
		}

		public GameObject gameObject { get { return owner; } }

		public Transform transform { get { return owner.transform; } }

		public T GetComponent<T>()
		{
			return owner.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return owner.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			owner.CollectComponents(list, includeInactive);
			return list.ToArray();
		}
	}
}
