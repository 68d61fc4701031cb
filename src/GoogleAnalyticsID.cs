/// <summary>
/// Analytics tracking id and a switch for reporting IDFA.
/// </summary>
public static class GoogleAnalyticsID
{
	public static readonly string id          = "YOUR_GOOGLE_ANALYTICS_ID"; 
	public static readonly bool   enableIDFA  = true;          // this will enable reporting IDFA to Google and send the event to additional action id. More here: https://developers.google.com/analytics/devguides/collection/upgrade/reference/gs-sdk-iad
}
