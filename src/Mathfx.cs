using UnityEngine;

/// <summary>
/// Plane geometry for the interface.
/// </summary>
public static class Mathfx
{
	/// <summary>
	/// Whether segment p1-p2 crosses segment p3-p4; if so, result is the crossing point.
	/// Parallel segments count as not crossing.
	/// </summary>
	public static bool LineIntersection(Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, ref Vector2 result)
	{
		Vector2 a = p2 - p1;
		Vector2 b = p4 - p3;
		float denominator = a.x * b.y - a.y * b.x;
		if (denominator == 0)
		{
			return false;
		}
		Vector2 c = p3 - p1;
		float t = (c.x * b.y - c.y * b.x) / denominator;
		float u = (c.x * a.y - c.y * a.x) / denominator;
		if (t < 0 || t > 1 || u < 0 || u > 1)
		{
			return false;
		}
		result = p1 + a * t;
		return true;
	}
}
