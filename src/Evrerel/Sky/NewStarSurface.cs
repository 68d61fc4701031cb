/*
 * Star surface whose material is animated and faded each frame. The shared loader brings in the
 * default planet mesh and a material. When the material arrives, LoadingComplete pushes the colour
 * settings into it. Body events drive two more things: a fake-distance scale when the star looks
 * too small, and the render queue from the transparent sort order. Its own OnWillRenderObject
 * raises the will-render event that feeds the first of these.
 */
using UnityEngine;
using System.IO;

using Evrerel;

namespace Evrerel.Sky
{
    public class NewStarSurface : BaseLoadingSurface
    {
        public int RenderQueueOffset;
        public Vector3 detailColor;
        public Vector3 detail2Color;
        public Vector3 activityColor;
        public float Power = 3f;
        public float Density = 10f;
        public float AnimationSpeed = 10f;

        protected LodResourceLoaderObject lodLoader
        {
            get
            {
                return loader as LodResourceLoaderObject;
            }
        }

        BaseBody.WillRenderInfo info = new BaseBody.WillRenderInfo();

        void OnMainSurfaceWillRender(BaseBody.WillRenderInfo obj)
        {
            if (baseBody.bodyObject != null &&
               baseBody.bodyObject.UseFakeDistance)
            {
                // Minimum apparent vertical size. Below it, the star is enlarged by the ratio,
                // e.g. a size of 0.005 gives a factor of 3.
                const float verticalScreenSize = 0.015f;

                Material mat = meshRenderer.sharedMaterial;

                if (obj.verticalScreenSize < verticalScreenSize)
                {
                    this.EnableKeyword("FAKE_DISTANCE");
                    mat.SetFloat("_FakeDistance", verticalScreenSize / obj.verticalScreenSize);
                }
                else
                {
                    this.DisableKeyword("FAKE_DISTANCE");
                }
                
                Helper.SetKeywords(mat, keywordsOn, keywordsOff);
            }
        }

        void OnEnable()
        {
            // Subscribes only when baseBody is already set at enable time.
            if (baseBody != null)
            {
                baseBody.eventMainSurfaceWillRender += OnMainSurfaceWillRender;
            }

            if (baseBody != null)
            {
                baseBody.eventTransparentSort += OnTransparentSorted;
            }
        }

        void OnDisable()
        {
            if (baseBody != null)
            {
                baseBody.eventMainSurfaceWillRender -= OnMainSurfaceWillRender;
            }

            if (baseBody != null)
            {
                baseBody.eventTransparentSort -= OnTransparentSorted;
            }
        }

        protected override void LoadingComplete(int lod)
        {
            base.LoadingComplete(lod);

            UpdateColors();
        }

        public void UpdateColors()
        {
            if (meshRenderer != null &&
                meshRenderer.sharedMaterial != null)
            {
                var mat = meshRenderer.sharedMaterial;
                mat.SetFloat("_Power", Power);
                mat.SetVector("_DetailColor", detailColor);
                mat.SetVector("_Detail2Color", detail2Color);
                mat.SetVector("_ActivityColor", activityColor);
            }
        }

        protected override void ConfigureLoader()
        {
            lodLoader.NeededLOD = baseBody.LODNumber;
            lodLoader.MaterialLoaded = LoadingComplete;
            // Always uses the default planet mesh, whatever the object is.
            lodLoader.meshPath = Path.Combine("Planets", "Default");
            lodLoader.meshAndMaterialAreNotSynced = true;
        }

        protected override void UpdateMaterial()
        {
            var mat = meshRenderer.sharedMaterial;

            // Multiplying by opacity fades the star through its density.
            mat.SetFloat("_Density", Density * opacity);

            // Time wraps into [0, 0.5). For example, 0.1 gives a phase of (0.1, 0.6, 0.8).
            float time = Mathf.Repeat(Time.time / AnimationSpeed, 0.5f);
            Vector3 animPhase = new Vector3(time, time + 0.5f, Mathf.PingPong((time + 0.5f) * 2, 1));

            mat.SetVector("_AnimPhase", animPhase);

            Helper.SetKeywords(mat, keywordsOn, keywordsOff);
        }

        void OnTransparentSorted(TransparentSorter.TransparentOrderInfo info)
        {
            Material mat = meshRenderer.sharedMaterial;

            // Each sort step is 10 queue slots. For example, offset 5 and order 3 give 2035.
            int queue = 2000 + RenderQueueOffset + info.order * 10;

            mat.renderQueue = queue;
        }

        protected virtual void OnWillRenderObject()
        {
            if (Camera.current == null)
                return;

            var currCam = Camera.current;

            var localCameraPosition = transform.InverseTransformPoint(currCam.transform.position);
            // arctg fov/2 == tan fov/2
            float d = localCameraPosition.magnitude;
            float t = Mathf.Tan(currCam.fieldOfView / 2f * Mathf.Deg2Rad);
            float p = 1f / d;
            // Vertical apparent size 1/(d·tan(fov/2)), compared against the fake-distance
            // threshold above.
            float vscreenSize = p / t;

            info.cameraId = currCam.GetInstanceID();
            info.localCameraPosition = localCameraPosition;
            info.worldCameraPosition = currCam.transform.position;
            info.localDistance = d;
            info.cameraTan = t;
            info.verticalScreenSize = vscreenSize;
            baseBody.RaiseMainSurfaceWillRender(info);
        }
    }
}
