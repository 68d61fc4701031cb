namespace Evrerel.SolarWalk
{
	/// <summary>
	/// How a panel spans the screen horizontally: the whole width (Full) or by its own anchors (Custom).
	/// </summary>
	public enum PanelAnchorType
	{
		Custom,
		Full
	}
}
