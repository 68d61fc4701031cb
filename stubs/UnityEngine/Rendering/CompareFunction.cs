// Stand-in for the Unity engine's UnityEngine.Rendering.CompareFunction: depth/stencil comparison modes (values as in Unity).
namespace UnityEngine.Rendering
{
	public enum CompareFunction { Equal = 3, NotEqual = 6 }
}
