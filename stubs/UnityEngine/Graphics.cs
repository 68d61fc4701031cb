// Stand-in for the Unity engine's Graphics: the draw calls are accepted and draw nothing (there is no graphics device).
namespace UnityEngine
{
	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
	}
}
