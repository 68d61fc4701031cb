// Stand-in for the Unity engine's GUIContent: the text of an IMGUI element.
namespace UnityEngine
{
	public class GUIContent
	{
		public string text { get; set; }
	}
}
