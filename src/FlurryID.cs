/// <summary>
/// Holds one read-only key string, flurryID, for other code to read.
/// </summary>
public static class FlurryID
{
	public static readonly string flurryID = "YOUR_FLURRY_API_KEY";
}
