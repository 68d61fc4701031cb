// Stand-in for the Unity engine's Shader: a named shader and the global shader values set on it; compiles and draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

		// The shader of that name (one object per name, as Unity keeps one per shader).
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		public static Shader Find(string name)
		{
			Shader shader;
			if (!shaders.TryGetValue(name, out shader))
			{
				shader = new Shader();
				shader.name = name;
				shaders.Add(name, shader);
			}
			return shader;
		}

		public static void SetGlobalMatrix(string name, Matrix4x4 value) { globals[name] = value; }
		public static void SetGlobalColor(string name, Color value) { globals[name] = value; }
	}
}
