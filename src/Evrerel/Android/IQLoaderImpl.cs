namespace Evrerel.Android
{
	/// <summary>
	/// The type of a platform's texture loader, which QLoaderImpl, the Android one, implements. It
	/// declares no members, as no code calls a loader through it.
	/// </summary>
	public interface IQLoaderImpl
	{
	}
}
