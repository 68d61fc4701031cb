namespace Evrerel.MathLib
{
	/// <summary>
	/// A size or point in whole pixels.
	/// </summary>
	public struct Vector2I
	{
		public int x;
		public int y;

		public Vector2I(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}
}
