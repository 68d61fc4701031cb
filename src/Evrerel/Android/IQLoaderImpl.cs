namespace Evrerel.Android
{
	/// <summary>
	/// A platform's texture loader; QLoaderImpl is the Android one. Nothing calls through it yet.
	/// </summary>
	public interface IQLoaderImpl
	{
	}
}
