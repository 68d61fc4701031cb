namespace Evrerel.Sky
{
	/// <summary>
	/// Santa's sleigh, shown from 16 to 26 December.
	/// </summary>
	public class Santa : SkyObject
	{
		/// <summary>
		/// The sleigh is framed like a craft of 10 km (in Earth radii).
		/// </summary>
		public double SurfaceRadius
		{
			get { return 10 / 6371.0; }
		}

		public Santa()
		{
			id = 0;
			name = "Santa";
		}

		public override SkyObjectType type
		{
			get { return SkyObjectType.Mission; }
		}
	}
}
