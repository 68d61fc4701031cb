/*
 * Each frame, lays the comet tail out as a straight row of points starting at the comet body,
 * sized from the comet's distance to the sun. CalculateComaParameters turns that distance into
 * head and tail sizes. Update then limits them, fades them near the cutoff distance, scales them
 * by the viewer's field of view and by opacity, and hands tailPath to the tail mesh. Beyond
 * SolarObject.MaxCometTailDistance the tail object is deactivated and nothing else is computed.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class CometTailSurface : SpriteSurface
    {
        public PlainLineMesh tail;
        private const float absMagnitude = 8.5f; // Absolute magnitude of comet
        private const float slope = 4;
        private SortedDictionary<int, Vector3D> tailPath = new SortedDictionary<int, Vector3D>();
        public float scaleDistanceKoef = 1000000f;
        public float fadeDistanceKoef = 0.8f;
        /// <summary>
        /// Number of points written into tailPath each frame, using keys 0 to tailSigmentLength -
        /// 1.
        /// </summary>
        private int tailSigmentLength = 8;

        protected override void Update()
        {
            base.Update();

            // hide tail when comet is very far from sun because of possible artifacts
            var cometPositionFromSun = baseBody.bodyObject.Position - Objects.sun.position;
            var distance = cometPositionFromSun.magnitude;

            bool showTail = (distance < SolarObject.MaxCometTailDistance);
            // SetActive is called only when the wanted state differs from the current one.
            if (showTail != tail.gameObject.activeSelf)
            {
                tail.gameObject.SetActive(showTail);
            }

            if (showTail)
            {
                // calculting coma and tail parameters
                CalculateComaParameters(distance, out var headDiameter, out var tailLenght);

                // The head is never smaller than 2.5% of the tail length: a tail of 2 and a head
                // of 0.01 give 0.05.
                float limitedHeadDiameter = Mathf.Max(headDiameter, 0.025f * tailLenght);
                float limitedTailLength = tailLenght - limitedHeadDiameter * limitedHeadDiameter / (slope * tailLenght) * scaleDistanceKoef;

                Vector3D sourcePosition = baseBody.bodyObject.Position;
                Vector3D directionFromSun = cometPositionFromSun.normalized;

                QuaternionD tailQuaternion = QuaternionD.AngleAxis(System.Math.Acos(Vector3D.Dot(Vector3D.forward, directionFromSun)), Vector3D.Cross(Vector3D.forward, directionFromSun));

                // The factor is 1 at fadeDistanceKoef times the cutoff distance and 0 at the
                // cutoff itself, so the tail shrinks to nothing just before it is hidden.
                float fadeKoef = MathEx.RemapToRange((float)distance, fadeDistanceKoef * (float)SolarObject.MaxCometTailDistance, (float)SolarObject.MaxCometTailDistance, 1.0f, 0);
                // when zooming we needs elongation of tail according to camera zoom
                limitedTailLength *= Mathf.Sin(SkyCoreBase.Viewer.UniversalFieldOfView * Mathf.Deg2Rad) / Mathf.Sin(SkyCoreBase.Viewer.MaxFOV * Mathf.Deg2Rad);
                limitedTailLength *= fadeKoef * opacity;

                Vector3D tailElementShift = tailQuaternion * Vector3D.forward * limitedTailLength;
                for (int i = 0; i != tailSigmentLength; ++i)
                {
                    // Point i lies (7 - i) / 7 of tailElementShift behind sourcePosition, so point
                    // 0 takes the full shift and point 7 is the comet position itself.
                    tailPath[i] = (sourcePosition - (tailElementShift * (tailSigmentLength - i - 1) / (tailSigmentLength - 1)));
                }

                tail.GenerateMesh(tailPath, 0, tailSigmentLength, sourcePosition);
            }
        }

        private void CalculateComaParameters(double distance, out float diameter, out float tailLength)
        {
            // With distanceInKilometers of 1000, absoluteMagnitude is 8.5 + 4 * 3 = 20.5, and the
            // head term becomes 10^0.428, about 2.68, before the scaling factors.
            float distanceInKilometers = (float)(distance * 23481.065876628472);
            float absoluteMagnitude = absMagnitude + slope * Mathf.Log10(distanceInKilometers);
            float apparentHeadDiameter = Mathf.Pow(10, (-0.0033F * absoluteMagnitude - 0.07F) * absoluteMagnitude + 3.25F);
            // This is close to 1 for large distances and 0 at zero distance, so both diameter and
            // tailLength vanish as distance approaches zero.
            float focusBrightness = 1 - Mathf.Pow(10, -2 * distanceInKilometers);
            diameter = apparentHeadDiameter * focusBrightness * (1 - Mathf.Pow(10, -1 * distanceInKilometers)) * 6.684587e-06f;
            float apparentTailLength = Mathf.Pow(10, (-0.0075F * absoluteMagnitude - 0.19F) * absoluteMagnitude + 2.10F);
            tailLength =  (float)(apparentTailLength * (1 - Mathf.Pow(10, -4 * distanceInKilometers)) * focusBrightness * 0.006684587064179629);
        }
    }
}
