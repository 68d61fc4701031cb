namespace Evrerel.Sky
{
	/// <summary>
	/// The 3D model of a body, as the hasModel column numbers it: none (a point only), the shared
	/// default mesh, or a mesh of its own.
	/// </summary>
	public enum ModelType
	{
		None = 0,
		Simple = 1,
		Custom = 2
	}
}
