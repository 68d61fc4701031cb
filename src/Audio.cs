using UnityEngine;
using Evrerel.SolarWalk;

/// <summary>
/// Interface sounds, played while the sounds setting is on: Sounds/Click for taps, and one of
/// Sounds/&lt;category&gt;1, 2, ... at random for a category.
/// </summary>
public static class Audio
{
	static AudioSource source;

	static AudioSource Source
	{
		get
		{
			if (source == null)
			{
				source = new GameObject("Audio").AddComponent<AudioSource>();
			}
			return source;
		}
	}

	public static void PlayClick()
	{
		Play(Resources.Load<AudioClip>("Sounds/Click"));
	}

	public static void PlayOneOfCategory(string category)
	{
		if (string.IsNullOrEmpty(category))
		{
			return;
		}
		int count = 0;
		while (Resources.Load<AudioClip>("Sounds/" + category + (count + 1)) != null)
		{
			count++;
		}
		if (count > 0)
		{
			Play(Resources.Load<AudioClip>("Sounds/" + category + Random.Range(1, count + 1)));
		}
	}

	static void Play(AudioClip clip)
	{
		if (clip != null && States.isSounds)
		{
			Source.PlayOneShot(clip, 1);
		}
	}
}
