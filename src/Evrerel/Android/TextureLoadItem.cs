namespace Evrerel.Android
{
	/// <summary>
	/// A texture file to load and the edge size in pixels wanted for it.
	/// </summary>
	public class TextureLoadItem
	{
		public string filePath;
		public int desiredSize;
	}
}
