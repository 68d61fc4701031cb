namespace Evrerel.Sky
{
	/// <summary>
	/// The 3D model of a body, as the hasModel column numbers it: the shared default mesh (also
	/// the type of every craft, which sets none), a mesh of its own, or none (no bodies at all).
	/// </summary>
	public enum ModelType
	{
		Simple = 0,
		Custom = 1,
		None = 2
	}
}
