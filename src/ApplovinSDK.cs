/// <summary>
/// Holds one read-only string, applovinSDK, for other code to read.
/// </summary>
public static class ApplovinSDK
{
	public static readonly string applovinSDK = "";
}
