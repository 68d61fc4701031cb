/*
 * Builds one-step transform matrices with Unity's TRS, the other two parts left neutral: zero
 * offset, identity rotation, unit scale.
 */
using UnityEngine;

namespace Evrerel.MathLib
{
	public static class Matrix4x4Extensions
	{
		public static Matrix4x4 Translation(Vector3 offset)
		{
			return Matrix4x4.TRS(offset, Quaternion.identity, Vector3.one);
		}

		public static Matrix4x4 Rotation(Quaternion rotation)
		{
			return Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
		}

		/// <summary>
		/// A zero scale component gives a singular matrix that has no inverse.
		/// </summary>
		public static Matrix4x4 Scaling(Vector3 scale)
		{
			return Matrix4x4.TRS(Vector3.zero, Quaternion.identity, scale);
		}
	}
}
