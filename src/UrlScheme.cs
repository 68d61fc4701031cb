/// <summary>
/// Same value as EvrerelAppIdentifier.appID; the two are set separately.
/// </summary>
public static class UrlScheme
{
	public static readonly string currentScheme = "solarwalk2";
}
