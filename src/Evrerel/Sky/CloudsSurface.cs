/*
 * Cloud layer on a solid surface. It tints the clouds from the surface color and scrolls the cloud
 * texture sideways over time.
 */
using UnityEngine;
using System;

namespace Evrerel.Sky
{
	public class CloudsSurface : SolidSurface
    {
        private Vector2 _cloudsOffset;
		private Color _cloudsColor;

		public Vector2 CloudsOffset {
			get { return _cloudsOffset; }
			set { _cloudsOffset = value; }
		}

		public Color CloudsColor {
			get { return _cloudsColor; }
			set { _cloudsColor = new Color(0.196f, 0.156f, 0.117f, 1.0f) * value; }
		}

		protected override void UpdateMaterial ()
		{
			base.UpdateMaterial ();
			// Update offset
			float speedMultiplier = 0.07f;

			var especialTime = Time.timeSinceLevelLoad / 20.0;
			// The x offset is IEEERemainder(0.0035 × seconds, 1), which stays within -0.5..0.5. At
			// 200 s it is 0.7 - 1 = -0.3, and the pattern repeats about every 286 s.
			CloudsOffset = new Vector2((float)Math.IEEERemainder (speedMultiplier * especialTime, 1f), 0f);
			meshRenderer.material.SetTextureOffset ("_CloudsTex", CloudsOffset);
		}

		protected override void UpdateColors (Color color)
		{
			base.UpdateColors (color);
			CloudsColor = color;
			meshRenderer.material.SetColor ("_CloudsColor", CloudsColor);
		}
	}
}
