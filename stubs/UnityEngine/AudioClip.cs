// Stand-in for the Unity engine's AudioClip: a sound asset whose data counts as loaded; holds no samples.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public AudioDataLoadState loadState { get; internal set; } = AudioDataLoadState.Loaded;
	}
}
