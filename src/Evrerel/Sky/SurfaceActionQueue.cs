using System.Collections.Generic;

namespace Evrerel.Sky
{
	/// <summary>
	/// The surface changes of one body (show or hide a surface), done one after another once
	/// launched: each waits until its surface reports the show or hide finished, then the body
	/// hears of it and the next one starts.
	/// </summary>
	public class SurfaceActionQueue
	{
		readonly BaseBody body;
		readonly List<SurfaceAction> actions = new List<SurfaceAction>();
		SurfaceAction running;
		bool launched;

		public SurfaceActionQueue(BaseBody body)
		{
			this.body = body;
		}

		public void Enqueue(SurfaceAction action)
		{
			actions.Add(action);
		}

		/// <summary>
		/// Starts the queued actions; actions queued later wait for the next launch.
		/// </summary>
		public void Launch()
		{
			launched = true;
			Next();
		}

		/// <summary>
		/// A new surface mode goes first: the actions not started yet are dropped (the mode queues
		/// its own for every surface); a running one finishes.
		/// </summary>
		public void UpdatePriority()
		{
			actions.Clear();
		}

		/// <summary>
		/// Keeps one action per surface from index start on, the last queued: a hide queued before
		/// a show of the same surface is dropped.
		/// </summary>
		public void Optimize(int start)
		{
			var later = new HashSet<string>();
			for (int i = actions.Count - 1; i >= start; i--)
			{
				if (!later.Add(actions[i].SurfaceName))
					actions.RemoveAt(i);
			}
		}

		void Next()
		{
			if (running != null || !launched)
				return;
			if (actions.Count == 0)
			{
				launched = false;
				return;
			}
			running = actions[0];
			actions.RemoveAt(0);
			BaseSurface surface = body.GetSurface(running.SurfaceName);
			if (surface == null)
			{
				// Its surface is gone (a hide before it removed it): nothing is left to do or report.
				running = null;
				Next();
				return;
			}
			surface.VisibilityChangeFinished = Finish;
			surface.Launch(running.Open);
		}

		void Finish()
		{
			SurfaceAction done = running;
			BaseSurface surface = body.GetSurface(done.SurfaceName);
			if (surface != null)
				surface.VisibilityChangeFinished = null;
			running = null;
			body.SurfaceActionFinished(done);
			Next();
		}
	}
}
