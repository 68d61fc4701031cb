// Stand-in for the Unity engine's Texture: the base of textures, keeping size and sampling settings; draws nothing.
namespace UnityEngine
{
	public class Texture : Object
	{
		internal int pixelWidth;
		internal int pixelHeight;

		public int width { get { return pixelWidth; } }
		public int height { get { return pixelHeight; } }

		public TextureWrapMode wrapMode { get; set; }

		// There is no graphics device: the object's instance id stands for the native texture name.
		public int GetNativeTextureID() { return GetInstanceID(); }
	}
}
