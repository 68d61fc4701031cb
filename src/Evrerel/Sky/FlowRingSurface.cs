/*
 * Adds a ring shadow to the animated flow surface. It projects the light onto a disc of the ring's
 * outer radius and passes the resulting matrix, the inner-to-outer ratio and a shadow texture to
 * the material. CalculateCircleShadowMatrix builds the matrix that maps positions into the disc's
 * shadow space as seen from the light.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class FlowRingSurface : FlowSurface
    {
        public Texture2D shadowTexture;

        public float maxRingRadius = 40;
        public float minRingRadius = 20;

        protected override void UpdateMaterial()
        {
            // The keyword is enabled before base.UpdateMaterial runs.
            EnableKeyword("RINGSHADOW_ON");
            base.UpdateMaterial();
            Material mat = meshRenderer.sharedMaterial;

            float innerRadius = minRingRadius * baseBody.bodyObject.CurrentRadiusScale;
            float outerRadius = maxRingRadius * baseBody.bodyObject.CurrentRadiusScale;

            Vector3D lightPos = baseBody.bodyObject.LightPosition;
            Matrix4x4 shadowMatrix = CalculateCircleShadowMatrix(outerRadius, Vector3.zero, Vector3.up, transform.InverseTransformPoint((Vector3)lightPos), Vector3.zero, 1.0f / (float)baseBody.bodyObject.SurfaceRadius);
            mat.SetMatrix("shadowMatrix", shadowMatrix);

            // With the default radii, shadowMinX is 20 / 40 = 0.5, whatever the radius scale,
            // since both radii are scaled alike.
            float shadowMinX = innerRadius / outerRadius;
            float shadowScaleX = Helper.Reciprocal(1.0f - shadowMinX);

            Vector3 shadowValues = new Vector3(shadowMinX, shadowScaleX, 1.0f + outerRadius);
            mat.SetVector("shadowValues", shadowValues);
            mat.SetTexture("shadowTexture", shadowTexture);
        }

        public static Quaternion Quaternion_LookRotation(Vector3 dir)
        {
            // A zero direction returns identity instead of being passed to LookRotation.
            if (dir.magnitude > 0)
                return Quaternion.LookRotation(dir);
            return Quaternion.identity;
        }

        public static Matrix4x4 CalculateCircleShadowMatrix(float occluderRadius, Vector3 occluderPosition, Vector3 occluderUp, Vector3 lightSourcePosition, Vector3 receiverPosition, float uniformScale)
        {
            var look = Quaternion_LookRotation(lightSourcePosition - occluderPosition);
            Vector3 up = Quaternion.Inverse(look) * occluderUp;
            // t is the disc's foreshortening along the light axis: 1 when the light faces the
            // disc's up axis and 0 when it lies in the disc plane.
            float t = Vector3.Dot(up, -Vector3.forward);
            Vector3 scale = new Vector3(occluderRadius,
                occluderRadius * t, 1.0f);
            // The roll brings the disc's projected up axis onto local y, so the y scale of radius
            // * t applies along it.
            look *= Quaternion.Euler(0, 0, -Mathf.Atan2(up.x, up.y) * Mathf.Rad2Deg);
            Matrix4x4 smatrix = Matrix4x4.TRS(receiverPosition, look, scale * uniformScale);
            // The inverse maps world positions into a space where the disc's shadow outline is a
            // unit circle.
            smatrix = smatrix.inverse;
            return (smatrix);
        }
    }
}
