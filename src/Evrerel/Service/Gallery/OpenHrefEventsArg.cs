using System;

namespace Evrerel.Service.Gallery
{
	/// <summary>
	/// The address of a link tapped in a text.
	/// </summary>
	public class OpenHrefEventsArg : EventArgs
	{
		public OpenHrefEventsArg(string href)
		{
			Href = href;
		}

		public string Href { get; private set; }
	}
}
