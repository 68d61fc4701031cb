namespace Evrerel.Sky
{
	/// <summary>
	/// A craft's launch: the launch site id and the launch time as a Julian date.
	/// </summary>
	public interface ILaunched
	{
		int launchSiteID { get; }
		double launchTime { get; }
	}
}
