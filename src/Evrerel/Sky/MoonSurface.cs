/*
 * Solid surface whose material receives the shadow that Objects.earth casts with light from
 * Objects.sun. Init builds the shadow lookup texture. Each material update writes the shadow only
 * while FakeSizeProgress is 0, and disables it otherwise.
 */
using UnityEngine;

namespace Evrerel.Sky
{
    public class MoonSurface : NewSolidSurface
    {
        public override void Init(BaseBody bb)
        {
            base.Init(bb);
            RegenerateShadowLut();
        }

        protected override void UpdateMaterial()
        {
            base.UpdateMaterial();

            if (Objects.Instance.FakeSizeProgress == 0)
            {
                WriteShadows(Objects.earth, Objects.sun, new Material[] { meshRenderer.sharedMaterial });
            }
            else
            {
                DisableShadows(new Material[] { meshRenderer.sharedMaterial });
            }
        }
    }
}
