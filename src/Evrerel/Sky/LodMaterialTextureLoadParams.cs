namespace Evrerel.Sky
{
	/// <summary>
	/// A texture of a surface's material that is not in the surface's texture folder: its path.
	/// </summary>
	public class LodMaterialTextureLoadParams
	{
		public string Name;
	}
}
