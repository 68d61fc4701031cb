// Stand-in for the Unity engine's Material: keeps the shader, properties and keywords assigned to it; draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		readonly Shader shader;
		readonly Dictionary<string, object> properties = new Dictionary<string, object>();
		readonly HashSet<string> keywords = new HashSet<string>();

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		// A copy of source with its shader, properties, keywords, render queue and name (Unity's copy constructor).
		public Material(Material source)
		{
			shader = source.shader;
			properties = new Dictionary<string, object>(source.properties);
			keywords = new HashSet<string>(source.keywords);
			renderQueue = source.renderQueue;
			name = source.name;
		}

		public int renderQueue { get; set; } = -1;

		public Color color
		{
			get { return GetProperty("_Color", Color.white); }
			set { properties["_Color"] = value; }
		}

		public Texture mainTexture
		{
			get { return GetProperty<Texture>("_MainTex", null); }
			set { properties["_MainTex"] = value; }
		}

		T GetProperty<T>(string name, T fallback)
		{
			object value;
			return properties.TryGetValue(name, out value) && value is T ? (T)value : fallback;
		}

		public void SetFloat(string name, float value) { properties[name] = value; }
		public void SetInt(string name, int value) { properties[name] = (float)value; }
		public void SetColor(string name, Color value) { properties[name] = value; }
		public void SetVector(string name, Vector4 value) { properties[name] = value; }
		public void SetMatrix(string name, Matrix4x4 value) { properties[name] = value; }
		public void SetTexture(string name, Texture value) { properties[name] = value; }

		// Offset and scale share the texture's _ST vector (scale in x, y; offset in z, w).
		public void SetTextureOffset(string name, Vector2 value)
		{
			Vector4 st = GetProperty(name + "_ST", new Vector4(1f, 1f, 0f, 0f));
			st.z = value.x;
			st.w = value.y;
			properties[name + "_ST"] = st;
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			Vector4 st = GetProperty(name + "_ST", new Vector4(1f, 1f, 0f, 0f));
			st.x = value.x;
			st.y = value.y;
			properties[name + "_ST"] = st;
		}

		public void EnableKeyword(string keyword) { keywords.Add(keyword); }
		public void DisableKeyword(string keyword) { keywords.Remove(keyword); }

		// Nothing is drawn, so every pass is ready.
		public bool SetPass(int pass) { return true; }
	}
}
