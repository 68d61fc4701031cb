/*
 * Adds a two-layer cloud flow to NewSolidSurface: it feeds the shader two phases half a cycle
 * apart plus a ping-pong blend weight, along with the clouds intensity.
 */
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel.Sky
{
    public class FlowSurface : NewSolidSurface
    {
        public float cloudsSpeed = 10;
        public float cloudsIntensity = 1;

        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();
            Material mat = meshRenderer.sharedMaterial;

            // A larger cloudsSpeed makes the cycle slower: with 10, the phase wraps every 5
            // seconds.
            float phase = Mathf.Repeat(Time.time / cloudsSpeed, 1.0f / 2);
            Vector3 anim = new Vector3(phase, phase + 1.0f / 2, Mathf.PingPong((phase + 1.0f / 2) * 2, 1));
            mat.SetVector("_AnimPhase", anim);
            mat.SetFloat("_CloudsIntensity", cloudsIntensity);
        }
    }
}
