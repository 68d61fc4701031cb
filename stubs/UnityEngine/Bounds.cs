// Stand-in for the Unity engine's Bounds: an axis-aligned box by centre and half-size.
namespace UnityEngine
{
	public struct Bounds
	{
		Vector3 _center;
		Vector3 _extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			_center = center;
			_extents = size * 0.5f;
		}

		public Vector3 center { get { return _center; } }
		public Vector3 extents { get { return _extents; } }
	}
}
