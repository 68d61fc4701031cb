/// <summary>
/// Holds read-only install conversion ID, label and value strings for other code.
/// </summary>
public static class AdWordsIDs
{
	public static readonly string installConversionID = "";
	public static readonly string installLabel = "";
	public static readonly string installValue = "";
}
