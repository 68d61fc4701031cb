// Stand-in for the Unity engine's copying behind Object.Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class ObjectCopier
	{
		const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static Object Copy(Object original)
		{
			// Originals to copies, so references inside the copied hierarchy point at the copies.
			var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (original is Component component)
			{
				CopyHierarchy(component.gameObject, copies);
				return (Object)copies[component];
			}
			if (original is GameObject go)
				return CopyHierarchy(go, copies);
			// An asset: every field, collections copied.
			var asset = (Object)RuntimeHelpers.GetUninitializedObject(original.GetType());
			for (Type t = original.GetType(); t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo field in t.GetFields(Fields))
					field.SetValue(asset, CopyValue(field.GetValue(original), copies));
			asset.name = original.name + "(Clone)";
			return asset;
		}

		// The copy is a root in the scene; its scripts get Awake once the whole copy exists.
		static GameObject CopyHierarchy(GameObject original, Dictionary<object, object> copies)
		{
			var components = new List<Component>();
			GameObject copy = CopyObject(original, null, copies, components);
			copy.name = original.name + "(Clone)";
			foreach (Component c in components)
				CopyFields(c, (Component)copies[c], copies);
			foreach (object o in copies.Values)
				if (o is GameObject go)
				{
					go.inScene = true;
					EngineLoop.Objects.Add(go);
				}
			EngineLoop.UpdateActivation(copy);
			return copy;
		}

		static GameObject CopyObject(GameObject original, Transform parent, Dictionary<object, object> copies, List<Component> components)
		{
			var copy = new GameObject(original.name, false);
			copy.layer = original.layer;
			copy.active = original.active;
			copies[original] = copy;
			copies[original.transform] = copy.transform;
			if (parent != null)
				copy.transform.SetParent(parent, false);
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			copy.transform.localScale = original.transform.localScale;
			foreach (Component c in original.components)
				if (!(c is Transform))
				{
					copies[c] = copy.AddComponent(c.GetType(), false);
					components.Add(c);
				}
			foreach (Transform child in original.transform.children)
				CopyObject(child.gameObject, copy.transform, copies, components);
			return copy;
		}

		// A component's own fields, as Unity copies its saved state: not readonly, [NonSerialized] or delegate fields,
		// and of a script only those Unity saves (the copy keeps what its constructor gave the others).
		static void CopyFields(Component original, Component copy, Dictionary<object, object> copies)
		{
			if (original is Behaviour behaviour)
				((Behaviour)copy).isEnabled = behaviour.isEnabled;
			for (Type t = original.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo field in t.GetFields(Fields))
					if (!field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(field.FieldType)
						&& (t.Assembly == typeof(Object).Assembly || Saved(field)))
						field.SetValue(copy, CopyValue(field.GetValue(original), copies));
		}

		// Unity saves a script's public and [SerializeField] fields of the types it saves.
		static bool Saved(FieldInfo field)
		{
			return (field.IsPublic || field.IsDefined(typeof(SerializeField))) && Saved(field.FieldType, true);
		}

		// Primitives, enums, strings, objects, the engine's types, the program's [Serializable] classes and structs,
		// and one-dimensional arrays and Lists of these (not of arrays or Lists).
		static bool Saved(Type type, bool outer)
		{
			if (type.IsArray)
				return outer && type.GetArrayRank() == 1 && Saved(type.GetElementType(), false);
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
				return outer && Saved(type.GetGenericArguments()[0], false);
			return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || type.Assembly == typeof(Object).Assembly
				|| type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract && !typeof(Delegate).IsAssignableFrom(type) && !type.FullName.StartsWith("System.");
		}

		// Objects of the copied hierarchy become their copies, other objects stay; arrays and generic collections are
		// copied (a List's items mapped too); anything else is shared.
		static object CopyValue(object value, Dictionary<object, object> copies)
		{
			if (value == null || value is string || value.GetType().IsValueType)
				return value;
			object copy;
			if (copies.TryGetValue(value, out copy))
				return copy;
			Type type = value.GetType();
			if (value is Array array)
			{
				var arrayCopy = (Array)array.Clone();
				if (array.Rank == 1 && !type.GetElementType().IsValueType)
					for (int i = 0; i < arrayCopy.Length; i++)
						arrayCopy.SetValue(CopyValue(arrayCopy.GetValue(i), copies), i);
				copy = arrayCopy;
			}
			else if (type.IsGenericType && type.Namespace == "System.Collections.Generic")
			{
				copy = Activator.CreateInstance(type, value);
				if (copy is IList list)
					for (int i = 0; i < list.Count; i++)
						list[i] = CopyValue(list[i], copies);
			}
			else
				return value;
			copies[value] = copy;
			return copy;
		}
	}
}
