// Stand-in for the Unity engine's MonoBehaviour: the base of scripts, whose messages (Awake, Start, Update, ...) the EngineLoop sends.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		// Whether OnEnable was the last of OnEnable/OnDisable sent.
		internal bool enableSent;

		// Runs the routine at once up to its first yield; fails, as in Unity, on an inactive object.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return EngineLoop.StartCoroutine(this, routine);
		}
	}
}
