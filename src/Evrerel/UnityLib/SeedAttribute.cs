using System;

namespace Evrerel.UnityLib
{
	/// <summary>
	/// Marks an int field that seeds a random generator, so the same value builds the same thing.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class SeedAttribute : Attribute
	{
	}
}
