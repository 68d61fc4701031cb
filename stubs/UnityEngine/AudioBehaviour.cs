// Stand-in for the Unity engine's AudioBehaviour: the base of audio components.
namespace UnityEngine
{
	public class AudioBehaviour : Behaviour
	{
	}
}
