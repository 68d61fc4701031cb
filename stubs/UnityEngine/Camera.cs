// Stand-in for the Unity engine's Camera: keeps its projection settings; its pixel size is the screen's; renders nothing.
namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float orthographicSize { get; set; } = 5f;
		public Matrix4x4 projectionMatrix { get; set; }

		// The camera rendering at the moment; the stand-in never renders, so there is none.
		public static Camera current { get { return null; } }

		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
	}
}
