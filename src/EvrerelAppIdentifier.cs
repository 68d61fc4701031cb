/// <summary>
/// Holds the read-only application identifier string for other code to read.
/// </summary>
public static class EvrerelAppIdentifier
{
	public static readonly string appID = "solarwalk2";
}
