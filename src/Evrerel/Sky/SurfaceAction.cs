namespace Evrerel.Sky
{
	/// <summary>
	/// A surface of a body to be shown (Open) or hidden.
	/// </summary>
	public class SurfaceAction
	{
		public string SurfaceName { get; private set; }
		public bool Open { get; private set; }

		public SurfaceAction(string surfaceName, bool open)
		{
			SurfaceName = surfaceName;
			Open = open;
		}
	}
}
