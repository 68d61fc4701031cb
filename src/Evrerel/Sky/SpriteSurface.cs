/*
 * Draws a body as a screen-sized sprite that has nothing to load and so is always ready. Each
 * frame Update pushes the faded colour and a scale taken from MinAllowablePixelSize over the
 * screen height. When noPixelScale is set, OnWillRenderObject replaces that scale using the
 * current camera's pixel height.
 */
using UnityEngine;

using Evrerel.MathLib;
using Evrerel;
namespace Evrerel.Sky
{
	public class SpriteSurface : BaseSurface
	{
		public SpriteSurface()
		{



		}
		protected override void Update()
		{
			base.Update();
			UpdateMaterial();
		}
		public static bool noPixelScale = false;

		private void OnEnable()
		{
			if (baseBody != null)
			{
				baseBody.eventTransparentSort += OnTransparentSorted;
			}
		}

		private void OnDisable()
		{
			if (baseBody != null)
			{
				baseBody.eventTransparentSort -= OnTransparentSorted;
			}
		}

		private void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
		{
			// There is no offset term here; for example, order 4 gives queue 2040.
			meshRenderer.material.renderQueue = 2000 + info.order * 10;
		}

		protected override void UpdateMaterial()
		{
			var mr = meshRenderer.material;
			float pxsize = solarObject.MinAllowablePixelSize;
			mr.SetFloat("_Scale", pxsize / Screen.height);
			Color color = mainColor;
			// ExternalAlpha is always applied here, without the landing-mission check that the
			// solid surfaces make.
			color.a = color.a * opacity * solarObject.ExternalAlpha;

			mr.SetColor("_Color", color);
		}

		public override bool IsReady
		{
			get { return true; }
		}


		void OnWillRenderObject()
		{
			if (noPixelScale)
			{
				meshRenderer.material.SetFloat("_Scale", (float)(solarObject.MinAllowablePixelSize / (Camera.current.pixelHeight * Utils.NotRoundedPixelScale(1))));
			}
		}
	}
}
