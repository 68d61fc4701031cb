using System;
using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Runs actions on the main thread: Add may be called from any thread, and the queued actions
	/// run in order in the next frame's Update.
	/// </summary>
	public static class Dispatcher
	{
		static readonly Queue<Action> queue = new Queue<Action>();
		static Runner runner;

		class Runner : MonoBehaviour
		{
			void Update()
			{
				while (true)
				{
					Action action;
					lock (queue)
					{
						if (queue.Count == 0)
						{
							return;
						}
						action = queue.Dequeue();
					}
					action();
				}
			}
		}

		public static void Add(Action action)
		{
			lock (queue)
			{
				queue.Enqueue(action);
				if (runner == null)
				{
					runner = new GameObject("Dispatcher").AddComponent<Runner>();
				}
			}
		}
	}
}
