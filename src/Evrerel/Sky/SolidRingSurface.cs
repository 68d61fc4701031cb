/*
 * Adds a ring shadow to a solid surface. UpdateMaterial turns on RINGSHADOW_ON before the base
 * material update. It then passes the shader a matrix into the ring's light-facing frame, the
 * inner-to-outer width values and the shadow texture. CalculateCircleShadowMatrix builds that
 * matrix from a disk occluder, its up axis and the light position.
 */
using UnityEngine;

using Evrerel.MathLib;

using Evrerel;
namespace Evrerel.Sky
{
	public class SolidRingSurface : SolidSurface
	{
		public Texture2D shadowTexture;
		/// <summary>
		/// Both radii are multiplied by the body's CurrentRadiusScale on each update.
		/// </summary>
		public float maxRingRadius = 40;
		public float minRingRadius = 20;

		protected override void UpdateMaterial()
		{
			EnableKeyword("RINGSHADOW_ON");
			base.UpdateMaterial();

			var m = meshRenderer.sharedMaterial;



			float r1 = minRingRadius * baseBody.bodyObject.CurrentRadiusScale;
			float r2 = maxRingRadius * baseBody.bodyObject.CurrentRadiusScale;
			var shadowMatrix = CalculateCircleShadowMatrix(r2, Vector3.zero, Vector3.up, transform.InverseTransformPoint((Vector3)baseBody.bodyObject.LightPosition), Vector3.zero, 1.0f / (float)baseBody.bodyObject.SurfaceRadius);
			m.SetMatrix("shadowMatrix", shadowMatrix);

			// With the defaults of 20 and 40, the ratio is 0.5, so 1 minus the ratio is also 0.5
			// before it goes to Helper.Reciprocal.
			float tminrmaxr = r1 / r2;
			float reciprocalOneMinustminrmaxr = Helper.Reciprocal(1.0f - tminrmaxr);
			var shadowValues = new Vector3(tminrmaxr, reciprocalOneMinustminrmaxr, 1.0f + r2);
			m.SetVector("shadowValues", shadowValues);
			m.SetTexture("shadowTexture", shadowTexture);

		}
		public static Quaternion Quaternion_LookRotation(Vector3 dir)
		{
			// A zero-length direction has no look rotation, so identity is used instead.
			if (dir.magnitude > 0)
				return Quaternion.LookRotation(dir);
			else
				return Quaternion.identity;
		}
		public static Matrix4x4 CalculateCircleShadowMatrix(float occluderRadius, Vector3 occluderPosition, Vector3 occluderUp, Vector3 lightSourcePosition, Vector3 receiverPosition, float uniformScale)
		{
			var ssRotation = Quaternion_LookRotation((lightSourcePosition - occluderPosition));
			var lightUpSS = Quaternion.Inverse(ssRotation) * occluderUp;
			// Minus the cosine between the occluder's up axis and the direction to the light, so a
			// disk seen edge-on from the light gets zero height.
			var upFactor = Vector3.Dot(lightUpSS, -Vector3.forward);
			var scale = new Vector3(occluderRadius, occluderRadius * upFactor, 1);

			var localToReceiverSS = Matrix4x4.identity;
			// Rolls the frame so the projected up axis lies along local y before the scale is
			// applied.
			ssRotation *= Quaternion.Euler(0, 0, -Mathf.Atan2(lightUpSS.x, lightUpSS.y) * Mathf.Rad2Deg);
			localToReceiverSS *= Matrix4x4Extensions.Translation(receiverPosition);
			localToReceiverSS *= Matrix4x4Extensions.Rotation(ssRotation);
			localToReceiverSS *= Matrix4x4Extensions.Scaling(scale * uniformScale);
			// The product maps unit-disk space into receiver space; inverting it gives
			// receiver-space points in disk units.
			localToReceiverSS = localToReceiverSS.inverse;
			return localToReceiverSS;
		}
	}
}
