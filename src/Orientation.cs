/*
 * Compares width and height once in Awake, then every frame in Update, and raises
 * OrientationChanged once per flip, after storing the new state.
 */
using System;
using UnityEngine;

/// <summary>
/// Raises OrientationChanged when the screen turns between landscape and portrait.
/// </summary>
public class Orientation : MonoBehaviour
{
	bool landscape;

	public event Action OrientationChanged;

	public static Orientation Instance
	{
		get { return Singleton<Orientation>.Instance; }
	}

	public static bool HasInstance
	{
		get { return Singleton<Orientation>.HasInstance; }
	}

	void Awake()
	{
		// A square screen counts as landscape.
		landscape = Screen.width >= Screen.height;
	}

	void Update()
	{
		bool now = Screen.width >= Screen.height;
		if (now != landscape)
		{
			landscape = now;
			if (OrientationChanged != null)
			{
				OrientationChanged();
			}
		}
	}
}
