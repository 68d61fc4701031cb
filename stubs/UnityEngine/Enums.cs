// Stand-in for the Unity engine's small enums used by the program (values as in Unity).
namespace UnityEngine
{
	public enum TextureFormat { ARGB32 = 5 }

	public enum TextureWrapMode { Clamp = 1 }

	public enum RenderTextureFormat { ARGBHalf = 2, Default = 7 }

	public enum FontStyle { Normal = 0 }

	public enum TextAnchor { MiddleCenter = 4 }

	public enum TextClipping { Overflow = 0 }

	public enum PrimitiveType { Sphere = 0 }

	public enum AudioDataLoadState { Loading = 1, Loaded = 2 }
}
