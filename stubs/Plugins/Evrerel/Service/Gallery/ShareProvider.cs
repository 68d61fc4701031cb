// Stands in for the sharing service's message settings: the tag is the app's name; there is no store page to link on this platform.
using UnityEngine;

namespace Evrerel.Service.Gallery
{
	public static class ShareProvider
	{
		public static string GetSharingMessageTag()
		{
			return "#" + Application.productName.Replace(" ", string.Empty);
		}

		public static string GetSharingMessageLink()
		{
			return string.Empty;
		}
	}
}
