/*
 * Draws the parent body in high detail by driving a child HDSurfaceImpl, and swaps between it and
 * the owner surface's mesh renderer each frame. Init finds the owner surface on the parent body,
 * and Start builds the child with a surface layer plus a clouds layer when the owner is a clouds
 * surface. Update then pushes shadow, cloud colour and rotation, positions, draw layer and light
 * data into the child before choosing a renderer. UpdateTransformation publishes global matrices
 * that the shaders read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Sky.HiRes;

namespace Evrerel.Sky
{
    /// <summary>
    /// Drives an HDSurfaceImpl child that draws the body in high detail and swaps it with the owner
    /// surface's own mesh renderer depending on on-screen size.
    /// </summary>
    public class HDSurface : BaseSurface
    {
        /// <summary>
        /// Created in Start. Update uses it with no null check and relies on Unity running Start
        /// before the first Update.
        /// </summary>
        private HDSurfaceImpl _hdSurfaceImpl;

        public BaseSurface owner;

        public CloudsSurface ownerCloudsSurface;
        public SolidSurface ownerSolidSurface;

        private Matrix4x4 mvp_cloud = Matrix4x4.zero;

        /// <summary>
        /// Layer index returned by AddLayer for clouds. It stays 0 when the owner is not a clouds
        /// surface, and each use is guarded by ownerCloudsSurface.
        /// </summary>
        int _cloudsLayer;

        /// <summary>
        /// Starts black, so UpdateColors pushes nothing while mainColor stays black.
        /// </summary>
        Color currentColor = Color.black;

        public override void Init(BaseBody bb)
        {
            base.Init(bb);

            // The owner is looked up only when it has not been assigned already, using the parent
            // body's first main surface name.
            if (owner == null)
            {
                var parent_body = transform.parent.GetComponent<BaseBody>();

                if (parent_body != null)
                {
                    owner = parent_body.GetSurface(parent_body.mainSurfaceNames[0]);

                    // Each cast yields null when owner is not that type. Start and Update branch
                    // on which one is set.
                    ownerSolidSurface = owner as SolidSurface;
                    ownerCloudsSurface = owner as CloudsSurface;
                }
            }
        }

        protected override void UpdateTransformation()
        {
            Shader.SetGlobalMatrix("mvp1_global", mvp1);

            if (ownerCloudsSurface != null && _hdSurfaceImpl != null)
            {
                var objLayerTransform = _hdSurfaceImpl.layers[_cloudsLayer].transform;
                // Builds a separate matrix from the clouds layer's own transform, so cloud shaders
                // follow that layer's rotation.
                BaseBody.CalculateMatrix(ref mvp_cloud, solarObject, objLayerTransform, Vector3D.zero, true);
                Shader.SetGlobalMatrix("mvp1_global_cloud", mvp_cloud);
            }
        }

        void Start()
        {
            var go = new GameObject();
            go.name = "HDSurfaceImpl";

            go.transform.parent = this.transform;

            _hdSurfaceImpl = go.AddComponent<HDSurfaceImpl>();

            const int drawLayer = 4;
            const int rendLayer = 5;

            string solarObjectName = solarObject.name;
            // Upper-cases only the first letter, e.g. "moon" becomes "Moon".
            solarObjectName = char.ToUpper(solarObjectName[0]) + solarObjectName.Substring(1);

            _hdSurfaceImpl.Init(solarObjectName, drawLayer, rendLayer);

            var l1 = new List<string>();
            l1.Add("_MainTex");
            l1.Add("_BumpTex");
            string l1shader = "Surface/PlanetBump";

            _hdSurfaceImpl.AddLayer(l1, l1shader, "MainSurface");

            if (ownerCloudsSurface != null)
            {
                var l2 = new List<string>();
                l2.Add("_CloudsTex");

                // Stores the index of the clouds layer so later per-layer colour, rotation and
                // light calls reach it.
                _cloudsLayer = _hdSurfaceImpl.AddLayer(l2, "Surface/CloudsOnly", "CloudsSurface");
            }

            _hdSurfaceImpl.hasCamera = true;

            _hdSurfaceImpl.transform.localScale = Vector3.one;
            _hdSurfaceImpl.transform.localPosition = Vector3.zero;
            // Propagates this object's layer to the newly parented child.
            this.gameObject.SetLayerRecursively(gameObject.layer);
            _hdSurfaceImpl.transform.localRotation = Quaternion.identity;

            // Starts hidden; Update turns it on only when the body is large enough and HDSurfaceImpl
            // reports ready.
            _hdSurfaceImpl.ShouldRender = false;
        }

        protected override void Update()
        {
            base.Update();

            UpdateColors(mainColor);

            // Falls back to a shadow of 0.2 when the owner is not a solid surface.
            _hdSurfaceImpl.SetShadow(ownerSolidSurface == null ? 0.2f : ownerSolidSurface.Shadow);
            if (ownerCloudsSurface != null)
            {
                _hdSurfaceImpl.SetColorForLayer(_cloudsLayer, ownerCloudsSurface.CloudsColor);
                // Maps CloudsOffset.x to degrees, e.g. 0.25 gives 90.
                _hdSurfaceImpl.SetAngleRotForLayer(ownerCloudsSurface.CloudsOffset.x * 360f, _cloudsLayer);
            }

            _hdSurfaceImpl.solarObjectPosition = baseBody.bodyObject.Position;
            _hdSurfaceImpl.objectTransformPosition = transform.position;
            // Carries the gap between the double-precision body position and the float transform
            // position.
            _hdSurfaceImpl.roundingCompensation = baseBody.bodyObject.Position - (Vector3D)transform.position;
            // Truncated quotient, e.g. a PixelSize of 1300 gives draw layer 2.
            _hdSurfaceImpl.SetCommonDrawLayer((int)(baseBody.bodyObject.PixelSize / 512f));

            var rotatedLight = baseBody.bodyObject.LightDirection;
            Vector3 local = transform.InverseTransformDirection((Vector3)rotatedLight);

            // Packs the local light direction from [-1,1] into [0,1], with x and y flipped. For
            // example, local (1,0,0) becomes (0, 0.5, 0.5, 0.5).
            var lightPos = new Color(
                0.5f - 0.5f * local.x,
                0.5f - 0.5f * local.y,
                0.5f + 0.5f * local.z,
                0.5f);

            _hdSurfaceImpl.SetLightPos(lightPos);
            if (ownerCloudsSurface != null)
            {
                // The clouds layer gets the light in its own local space, because that layer is
                // rotated separately.
                _hdSurfaceImpl.SetLightDir(
                _hdSurfaceImpl.layers[_cloudsLayer].transform.InverseTransformDirection((Vector3)rotatedLight));
            }

            // Switches to high detail once the body covers more than half the shorter screen side,
            // e.g. over 540 pixels on a 1920x1080 screen, and only while HDSurfaceImpl is ready, so exactly
            // one of the two renderers draws.
            if (baseBody.bodyObject.PixelSize > Mathf.Min(Screen.width, Screen.height) / 2 &&
                _hdSurfaceImpl.IsReady)
            {
                owner.meshRenderer.enabled = false;
                _hdSurfaceImpl.ShouldRender = true;
            }
            else
            {
                owner.meshRenderer.enabled = true;
                _hdSurfaceImpl.ShouldRender = false;
            }
        }

        /// <summary>
        /// Sets the global _ColorHD only when the colour changes, which avoids a shader call every
        /// frame.
        /// </summary>
        public void UpdateColors(Color c)
        {
            if (currentColor != c)
            {
                currentColor = c;
                Shader.SetGlobalColor("_ColorHD", currentColor);
            }
        }

        /// <summary>
        /// Always true, so this surface never holds back the body. The child's own readiness is
        /// checked in Update instead.
        /// </summary>
        public override bool IsReady
        {
            get { return true; }
        }

        /// <summary>
        /// Hides the child whenever the component is enabled again, until Update decides otherwise.
        /// </summary>
        void OnEnable()
        {
            if(_hdSurfaceImpl != null)
            {
                _hdSurfaceImpl.ShouldRender = false;
            }
        }

        /// <summary>
        /// Restores the owner's renderer so the body stays visible while this surface is off.
        /// </summary>
        void OnDisable()
        {
            owner.meshRenderer.enabled = true;
        }
    }    
}
