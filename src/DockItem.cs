using UnityEngine;
using Evrerel.Interface;

public class DockItem : Control
{
	// placeholder - any logic can be in here so we don't rely on specific node types
	public float selected;
	/// <summary>
	/// Set by the dock from the light factor at each layout.
	/// </summary>
	public float lightColorComponent;
}
