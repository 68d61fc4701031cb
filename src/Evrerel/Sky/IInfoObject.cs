namespace Evrerel.Sky
{
	/// <summary>
	/// What the info panel shows about an object: its names, its figures and its tags for the
	/// text, gallery and infographics look-ups.
	/// </summary>
	public interface IInfoObject
	{
		string tag { get; }
		string galleryTag { get; }
		string Title { get; }
		string ShortTitle { get; }
		bool Allowed3D { get; }
		string GetFiguresKind();
		string GetInfographicsKind();
		string GetValueForKey(string key, double JD, SkyObject sun, INavigator navigator);
	}
}
