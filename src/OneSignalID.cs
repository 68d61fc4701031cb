/// <summary>
/// Holds one read-only string, oneSignalAppId, for other code to read.
/// </summary>
public static class OneSignalId
{
	public static readonly string oneSignalAppId = "YOUR_ONESIGNAL_APP_ID";
}
