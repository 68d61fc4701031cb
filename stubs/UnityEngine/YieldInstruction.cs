// Stand-in for the Unity engine's YieldInstruction and the instructions derived from it that coroutines yield.
using System.Collections;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	// A running coroutine; yielding it waits until it has finished.
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		// What the routine yielded last, and in which frame.
		internal object current;
		internal int yieldFrame;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}
	}

	// Resumes the coroutine at the end of the frame, after every LateUpdate.
	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	// The stand-in finishes its asynchronous work before returning the operation.
	public class AsyncOperation : YieldInstruction
	{
	}
}
