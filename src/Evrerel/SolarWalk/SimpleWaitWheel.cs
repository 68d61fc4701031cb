using UnityEngine;
using Evrerel.Interface;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// A wheel that turns while it is shown, to tell that something is loading.
	/// </summary>
	public class SimpleWaitWheel : Control
	{
		// Degrees per second, clockwise.
		public float speed = 360;

		void Update()
		{
			transform.localRotation = transform.localRotation * Quaternion.AngleAxis(-speed * Time.deltaTime, Vector3.forward);
		}
	}
}
