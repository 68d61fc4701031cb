// Stand-in for the Unity engine's GameObject: a named, layered object in the scene holding a Transform and components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		// False for prefab templates loaded from Resources: they are not in the scene and get no messages.
		internal bool inScene;
		internal bool active = true;
		static Mesh sphere;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			transform = new Transform();
			transform.Attach(this);
			components.Add(transform);
			this.inScene = inScene;
			if (inScene)
				EngineLoop.Objects.Add(this);
		}

		public Transform transform { get; }

		public int layer { get; set; }

		public bool activeSelf { get { return active; } }

		public bool activeInHierarchy
		{
			get { return inScene && !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (active == value)
				return;
			active = value;
			EngineLoop.UpdateActivation(this);
		}

		// Unity's primitive (the one type there is, a sphere of radius 0.5): a shared mesh and a renderer with a
		// material of its own.
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			var go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>().sharedMesh = sphere ?? (sphere = SphereMesh());
			go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
			return go;
		}

		// Rings of latitude from the north pole down, front faces clockwise seen from outside.
		static Mesh SphereMesh()
		{
			const int rings = 16, segments = 24;
			var vertices = new List<Vector3>();
			var uv = new List<Vector2>();
			var triangles = new List<int>();
			for (int i = 0; i <= rings; i++)
				for (int j = 0; j <= segments; j++)
				{
					double lat = Math.PI * i / rings, lon = 2 * Math.PI * j / segments;
					vertices.Add(new Vector3((float)(Math.Sin(lat) * Math.Cos(lon)), (float)Math.Cos(lat), (float)(Math.Sin(lat) * Math.Sin(lon))) * 0.5f);
					uv.Add(new Vector2((float)j / segments, 1f - (float)i / rings));
					if (i < rings && j < segments)
					{
						int a = i * (segments + 1) + j, b = a + segments + 1;
						triangles.AddRange(new[] { a, a + 1, b, b, a + 1, b + 1 });
					}
				}
			var mesh = new Mesh();
			mesh.name = "Sphere";
			mesh.vertices = vertices.ToArray();
			mesh.uv = uv.ToArray();
			mesh.triangles = triangles.ToArray();
			mesh.RecalculateNormals();
			return mesh;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T), true);
		}

		// A live add (not a prefab's or a copy's) first adds the components that type requires, and the script gets
		// Awake and OnEnable at once.
		internal Component AddComponent(Type type, bool live)
		{
			if (live)
				foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
					if (GetComponent(require.type) == null)
						AddComponent(require.type, true);
			var component = (Component)Activator.CreateInstance(type, true);
			component.Attach(this);
			components.Add(component);
			if (live && component is MonoBehaviour behaviour)
				EngineLoop.UpdateActivation(behaviour);
			return component;
		}

		internal Component GetComponent(Type type)
		{
			foreach (Component component in components)
				if (type.IsInstanceOfType(component))
					return component;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component component in components)
				if (component is T found)
					return found;
			return default(T);
		}

		// Searches this object, then its children depth first; only active objects.
		public T GetComponentInChildren<T>()
		{
			if (!activeInHierarchy)
				return default(T);
			T found = GetComponent<T>();
			if (found != null)
				return found;
			foreach (Transform child in transform.children)
			{
				found = child.gameObject.GetComponentInChildren<T>();
				if (found != null)
					return found;
			}
			return default(T);
		}

		// The components of type T here and in the children, depth first.
		internal void CollectComponents<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return;
			foreach (Component component in components)
				if (component is T found)
					list.Add(found);
			foreach (Transform child in transform.children)
				child.gameObject.CollectComponents(list, includeInactive);
		}

		// The first active object with that name. A name with '/' is a path through children; a leading '/'
		// means the first part is a root object.
		public static GameObject Find(string name)
		{
			bool rooted = name.StartsWith("/");
			string[] parts = name.TrimStart('/').Split('/');
			foreach (GameObject go in EngineLoop.Objects)
			{
				if (go.name != parts[0] || (rooted && go.transform.parent != null))
					continue;
				Transform t = go.transform;
				for (int i = 1; i < parts.Length && t != null; i++)
					t = t.Find(parts[i]);
				if (t != null && t.gameObject.activeInHierarchy)
					return t.gameObject;
			}
			return null;
		}
	}
}
