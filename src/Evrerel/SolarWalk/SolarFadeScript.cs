using System;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Fades space out to black and back in: an image effect of the main camera that, while
	/// enabled, draws the camera's image through fadeMaterial darkened by the fade.
	/// </summary>
	public class SolarFadeScript : MonoBehaviour
	{
		public Material fadeMaterial;
		public float duration = 0.5f;

		readonly AnimatedFloat fade = new AnimatedFloat();
		Action<bool> completion;

		public void FadeSpaceOutAnimated(Action<bool> completion)
		{
			Animate(1, completion);
		}

		public void FadeSpaceInAnimated(Action<bool> completion)
		{
			Animate(0, completion);
		}

		/// <summary>
		/// A fade still running is cut short and its completion gets false.
		/// </summary>
		void Animate(float target, Action<bool> done)
		{
			Action<bool> interrupted = completion;
			completion = done;
			enabled = true;
			fade.OnFinish = () =>
			{
				Action<bool> finished = completion;
				completion = null;
				if (finished != null)
					finished(true);
			};
			fade.StartAnimation(target, fade.Current, Curve.Linear, duration);
			if (interrupted != null)
				interrupted(false);
		}

		void Update()
		{
			fade.Update(Time.deltaTime);
		}

		void OnRenderImage(RenderTexture source, RenderTexture destination)
		{
			fadeMaterial.color = new Color(0, 0, 0, fade.Current);
			Graphics.Blit(source, destination, fadeMaterial, 0);
		}
	}
}
