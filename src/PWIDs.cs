/// <summary>
/// Holds the read-only strings pushwooshID and pushwooshGCM for other code to read.
/// </summary>
public static class PWIDs
{
	public static readonly string pushwooshID = "YOUR_PUSHWOOSH_APP_ID";
	public static readonly string pushwooshGCM = "YOUR_GCM_SENDER_ID";
}
