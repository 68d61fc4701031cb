// Stand-in for the Unity engine's prefab and material assets: reads the plain-text JSON files that Resources loads.
//
// A prefab is the file <Resources path>.prefab holding one object:
//   {
//     "name": "Root",              optional (default "GameObject"); the root takes the file's name anyway
//     "active": false,             optional, default true
//     "layer": 5,                  optional, default 0
//     "position": [x, y, z],       optional local position, default [0, 0, 0]
//     "rotation": [x, y, z],       optional local Euler angles in degrees, default [0, 0, 0]
//     "scale": [x, y, z],          optional local scale, default [1, 1, 1]
//     "components": [ { "type": "Full.Type.Name", "fields": { "name": value, ... } } ],
//     "children": [ { an object like this one } ]
//   }
// "fields" may name any instance field (private and inherited ones too) or settable property. A value is:
//   a number, a string (also an enum's name) or true/false;
//   an array, for an array or List<T>;
//   an array of numbers, for a struct built by its constructor with that many parameters (Vector3 [x, y, z],
//     Color [r, g, b, a]);
//   an object, for a struct or plain class, member by member ({"x": 1, "y": 2});
//   {"ref": "Child/Sub"}: an object of the same prefab by its path from the root ("" is the root); for a field of a
//     component type, that type's component of the object, or the one named by "component": "Full.Type.Name" (or the
//     short name);
//   {"asset": "Textures/X"}: an asset by its Resources path; for a field of a component type, that component of the
//     prefab found there.
// Comments and trailing commas are allowed. Types are found by full name in the loaded assemblies and in
// Assembly-CSharp. A loaded prefab is a template: not in the scene, sent no messages; Instantiate copies it.
//
// A material is the file <Resources path>.mat: {"shader": "Shader/Name", "fields": { ... }} with fields as above,
// e.g. "color": [1, 1, 1, 1], "mainTexture": {"asset": "Textures/X"}, "renderQueue": 3000.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	internal static class PrefabLoader
	{
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly JsonDocumentOptions options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();

		internal static GameObject LoadPrefab(string file)
		{
			using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), options))
			{
				// Fields are set once every object and component exists, so references can point anywhere in the prefab.
				var fields = new List<(object target, JsonElement values)>();
				GameObject root = CreateObject(document.RootElement, null, fields);
				foreach (var (target, values) in fields)
					SetMembers(target, values, root);
				return root;
			}
		}

		internal static Material LoadMaterial(string file)
		{
			using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file), options))
			{
				JsonElement e = document.RootElement;
				var material = new Material(Shader.Find(e.GetProperty("shader").GetString()));
				if (e.TryGetProperty("fields", out JsonElement values))
					SetMembers(material, values, null);
				return material;
			}
		}

		static GameObject CreateObject(JsonElement e, Transform parent, List<(object, JsonElement)> fields)
		{
			var go = new GameObject(e.TryGetProperty("name", out JsonElement name) ? name.GetString() : "GameObject", false);
			if (parent != null)
				go.transform.SetParent(parent, false);
			if (e.TryGetProperty("active", out JsonElement active))
				go.active = active.GetBoolean();
			if (e.TryGetProperty("layer", out JsonElement layer))
				go.layer = layer.GetInt32();
			if (e.TryGetProperty("position", out JsonElement position))
				go.transform.localPosition = (Vector3)Convert(position, typeof(Vector3), null);
			if (e.TryGetProperty("rotation", out JsonElement rotation))
			{
				var angles = (Vector3)Convert(rotation, typeof(Vector3), null);
				go.transform.localRotation = Quaternion.Euler(angles.x, angles.y, angles.z);
			}
			if (e.TryGetProperty("scale", out JsonElement scale))
				go.transform.localScale = (Vector3)Convert(scale, typeof(Vector3), null);
			if (e.TryGetProperty("components", out JsonElement components))
				foreach (JsonElement c in components.EnumerateArray())
				{
					Type type = FindType(c.GetProperty("type").GetString());
					Component component = type == typeof(Transform) ? go.transform : go.AddComponent(type, false);
					if (c.TryGetProperty("fields", out JsonElement values))
						fields.Add((component, values));
				}
			if (e.TryGetProperty("children", out JsonElement children))
				foreach (JsonElement child in children.EnumerateArray())
					CreateObject(child, go.transform, fields);
			return go;
		}

		static Type FindType(string fullName)
		{
			Type type;
			if (types.TryGetValue(fullName, out type))
				return type;
			for (int pass = 0; pass < 2 && type == null; pass++)
			{
				if (pass == 1)
					try { Assembly.Load("Assembly-CSharp"); } catch (FileNotFoundException) { }
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
					if ((type = assembly.GetType(fullName)) != null)
						break;
			}
			if (type == null)
				throw new InvalidDataException("Prefab: no type " + fullName);
			types[fullName] = type;
			return type;
		}

		static void SetMembers(object target, JsonElement values, GameObject root)
		{
			foreach (JsonProperty value in values.EnumerateObject())
				SetMember(target, value.Name, value.Value, root);
		}

		static void SetMember(object target, string name, JsonElement value, GameObject root)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo field = t.GetField(name, Members);
				if (field != null)
				{
					field.SetValue(target, Convert(value, field.FieldType, root));
					return;
				}
				PropertyInfo property = t.GetProperty(name, Members);
				if (property != null && property.CanWrite)
				{
					property.SetValue(target, Convert(value, property.PropertyType, root));
					return;
				}
			}
			throw new InvalidDataException("Prefab: " + target.GetType() + " has no field " + name);
		}

		static object Convert(JsonElement value, Type type, GameObject root)
		{
			switch (value.ValueKind)
			{
				case JsonValueKind.Null:
					return null;
				case JsonValueKind.True:
				case JsonValueKind.False:
					return value.GetBoolean();
				case JsonValueKind.String:
					return type.IsEnum ? Enum.Parse(type, value.GetString()) : value.GetString();
				case JsonValueKind.Number:
					if (type.IsEnum)
						return Enum.ToObject(type, value.GetInt64());
					if (type == typeof(float) || type == typeof(double) || type == typeof(object))
						return System.Convert.ChangeType(value.GetDouble(), type == typeof(object) ? typeof(double) : type, CultureInfo.InvariantCulture);
					return System.Convert.ChangeType(value.GetInt64(), type, CultureInfo.InvariantCulture);
				case JsonValueKind.Array:
					return ConvertArray(value, type, root);
			}
			if (value.TryGetProperty("ref", out JsonElement path))
				return Reference(root, path.GetString(), value, type);
			if (value.TryGetProperty("asset", out JsonElement assetPath))
			{
				bool wantsComponent = typeof(Component).IsAssignableFrom(type);
				Object asset = Resources.LoadFile(Path.Combine(Application.dataPath, "Resources", assetPath.GetString()), wantsComponent ? typeof(GameObject) : type);
				if (asset == null)
					throw new InvalidDataException("Prefab: no asset " + assetPath.GetString() + " of type " + type);
				return wantsComponent ? ((GameObject)asset).GetComponent(type) : asset;
			}
			object result = Activator.CreateInstance(type, true);
			SetMembers(result, value, root);
			return result;
		}

		static object ConvertArray(JsonElement value, Type type, GameObject root)
		{
			int count = value.GetArrayLength();
			if (type.IsArray)
			{
				Array array = Array.CreateInstance(type.GetElementType(), count);
				for (int i = 0; i < count; i++)
					array.SetValue(Convert(value[i], type.GetElementType(), root), i);
				return array;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (JsonElement item in value.EnumerateArray())
					list.Add(Convert(item, type.GetGenericArguments()[0], root));
				return list;
			}
			// A struct from its constructor's arguments.
			foreach (ConstructorInfo constructor in type.GetConstructors())
			{
				ParameterInfo[] parameters = constructor.GetParameters();
				if (parameters.Length != count)
					continue;
				var arguments = new object[count];
				for (int i = 0; i < count; i++)
					arguments[i] = Convert(value[i], parameters[i].ParameterType, root);
				return constructor.Invoke(arguments);
			}
			throw new InvalidDataException("Prefab: " + type + " has no constructor of " + count + " values");
		}

		static object Reference(GameObject root, string path, JsonElement value, Type type)
		{
			Transform target = path.Length == 0 ? root.transform : root.transform.Find(path);
			if (target == null)
				throw new InvalidDataException("Prefab " + root.name + ": no object " + path);
			GameObject go = target.gameObject;
			if (value.TryGetProperty("component", out JsonElement componentName))
			{
				string wanted = componentName.GetString();
				foreach (Component component in go.components)
					if (component.GetType().FullName == wanted || component.GetType().Name == wanted)
						return component;
				throw new InvalidDataException("Prefab " + root.name + ": no component " + wanted + " on " + path);
			}
			return typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : go;
		}
	}
}
