// Stands in for the ad network plug-in: it takes its settings and shows no ads.
namespace Evrerel.Service
{
	public class AdCenter
	{
		public AdCenter(string appId, string serverURL, float expectedSessionLength)
		{
		}
	}
}
