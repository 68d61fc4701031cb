using System.Collections.Generic;
using UnityEngine;

namespace Evrerel.SolarWalk
{
	/// <summary>
	/// The camera effects of the scene object "CamerasEffects": the blur behind panels is made
	/// from the cameras added as pre-blur cameras.
	/// </summary>
	public class CamerasEffectsManager : MonoBehaviour
	{
		public static CamerasEffectsManager Instance { get; private set; }

		/// <summary>
		/// HDR effects need half-float render targets.
		/// </summary>
		public static bool HDRSupported
		{
			get { return Utils.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf); }
		}

		readonly List<Camera> preBlurCameras = new List<Camera>();

		void Awake()
		{
			Instance = this;
		}

		public void AddPreBlurCamera(Camera camera)
		{
			if (!preBlurCameras.Contains(camera))
				preBlurCameras.Add(camera);
		}

		public void RemovePreBlurCamera(Camera camera)
		{
			preBlurCameras.Remove(camera);
		}
	}
}
