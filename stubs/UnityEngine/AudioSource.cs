// Stand-in for the Unity engine's AudioSource: keeps its clip, range and play state; plays nothing.
using System;

namespace UnityEngine
{
	public class AudioSource : AudioBehaviour
	{
		// Not copied by Instantiate: a copy starts stopped.
		[NonSerialized] bool playing;

		public AudioClip clip { get; set; }
		public float maxDistance { get; set; } = 500f;

		// Playing from Play until Stop; a source without a clip does not play.
		public bool isPlaying { get { return playing && clip != null; } }

		public void Play() { playing = true; }
		public void Stop() { playing = false; }

		// The clip of the last one-shot sound; a one-shot sound does not change the source's own play state.
		public AudioClip oneShotClip { get; private set; }

		public void PlayOneShot(AudioClip clip, float volumeScale) { oneShotClip = clip; }
	}
}
