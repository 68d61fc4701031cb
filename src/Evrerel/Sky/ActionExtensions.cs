using System;

namespace Evrerel.Sky
{
	public static class ActionExtensions
	{
		/// <summary>
		/// Invokes the action if anyone is subscribed.
		/// </summary>
		public static void Raise(this Action action)
		{
			if (action != null)
				action();
		}
	}
}
