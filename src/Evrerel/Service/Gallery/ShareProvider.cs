namespace Evrerel.Service.Gallery
{
	/// <summary>
	/// What a shared message says about the app: its hashtag and the link that opens it.
	/// </summary>
	public static class ShareProvider
	{
		public static string GetSharingMessageTag()
		{
			return "#" + EvrerelAppIdentifier.appID;
		}

		public static string GetSharingMessageLink()
		{
			return UrlScheme.currentScheme + "://";
		}
	}
}
