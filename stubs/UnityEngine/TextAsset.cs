// Stand-in for the Unity engine's TextAsset: the text of a .txt, .json or .bytes file under Resources.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal TextAsset(string text)
		{
			this.text = text;
		}

		public string text { get; }
	}
}
