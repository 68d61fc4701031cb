namespace Evrerel.Sky
{
	/// <summary>
	/// What the user has selected.
	/// </summary>
	public interface ISelection
	{
		SkyObject SelectedObject { get; }
	}
}
