namespace Evrerel.Sky
{
	/// <summary>
	/// A row of the EllipticalObject table: an asteroid, dwarf planet or comet and its osculating
	/// elements (distances in AU, angles in degrees, period in years, mean motion in degrees per
	/// day, epoch and time of pericenter as Julian dates). fromServer marks rows the online
	/// refresh wrote.
	/// </summary>
	public class EllipticalObject
	{
		public int id { get; set; }
		public SkyObjectType type { get; set; }
		public string name { get; set; }
		public string info { get; set; }
		public string descriptionURL { get; set; }
		public double radius { get; set; }
		public float albedo { get; set; }
		public int hasModel { get; set; }
		public bool hasTexture { get; set; }
		public bool fromServer { get; set; }

		public double epoch { get; set; }
		public double period { get; set; }
		public double semiMajorAxis { get; set; }
		public double eccentricity { get; set; }
		public double inclination { get; set; }
		public double ascendingNode { get; set; }
		public double argOfPericenter { get; set; }
		public double meanAnomaly { get; set; }
		public double pericenterDistance { get; set; }
		public double timeOfPericenter { get; set; }
		public double meanMotion { get; set; }
		public double trueAnomaly { get; set; }
		public double apocenterDistance { get; set; }
	}
}
