/*
 * Shows a body's interior as two models, o1 and o2. Show and Hide animate o2's local rotation
 * about Y and set a stencil comparison on every material under the body. LoadResources fetches two
 * meshes and one texture asynchronously and counts completions in countLoaded. IsReady turns true
 * once all three have arrived. Point helpers map local points through the body's double-precision
 * position, avoiding float world positions.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;
using Evrerel;
using Evrerel.MathLib;
using System.IO;

namespace Evrerel.Sky
{
    public class InteriorSurface : BaseSurface
    {    
        public GameObject o1;
        public GameObject o2;

        public float angle = 100;
        public float animationTime = 2;

        /// <summary>
        /// Drives o2's rotation. Update applies its output every frame, and its OnFinish callback
        /// reports Show or Hide as done.
        /// </summary>
        AnimatedQuaternion rotAnim = new AnimatedQuaternion();

        /// <summary>
        /// True from Show until Hide. While it is set, UpdateMaterial keeps forcing the Equal
        /// stencil comparison and the current opacity.
        /// </summary>
        bool shown = false;

        Renderer o1Renderer;
        Renderer o2Renderer;

        // Use this for initialization
        public override void Init(BaseBody bb)
        {
            base.Init(bb);

            o1Renderer = o1.GetComponent<Renderer>();
            o2Renderer = o2.GetComponent<Renderer>();
        }

        public Vector2 LocalPointToScreenCentered(Vector3 w)
        {
            // Builds the world point in doubles from the body position, rotation and lossy scale.
            // It then makes the point relative to the viewer before projecting it to
            // screen-centred coordinates.
            Vector3D p = MathEx.TransformPoint((Vector3D)w, baseBody.bodyObject.Position, (QuaternionD)transform.rotation, (Vector3D)transform.lossyScale);
            return (Vector3)MathEx.WorldToScreenCenteredPoint(p - SkyCoreBase.Viewer.Position, SkyCoreBase.Viewer.Rotation, SkyCoreBase.Viewer.Tan);
        }

        public Vector3D TransformPoint(Vector3 w)
        {
            return MathEx.TransformPoint((Vector3D)w, baseBody.bodyObject.Position, (QuaternionD)transform.rotation, (Vector3D)transform.lossyScale);
        }

        public Vector3D InverseTransformPoint(Vector3 w)
        {
            return MathEx.InverseTransformPoint((Vector3D)w, baseBody.bodyObject.Position, (QuaternionD)transform.rotation, (Vector3D)transform.lossyScale);
        }
        
        protected override void Show()
        {
            // When the surface is already active and no animation is running, Show completes at
            // once.
            if (gameObject.activeSelf && !rotAnim.Processing)
            {
                OnShowDone();
                return;
            }

            gameObject.SetActive(true);
            shown = true;

            // Animates between o2's current local rotation and a rotation of angle degrees about Y
            // over animationTime.
            rotAnim.StartAnimation(
                Quaternion.Euler(0f, angle, 0f), o2.transform.localRotation,
                Curve.NonLinear, animationTime);

            rotAnim.OnFinish = () => OnShowDone();

            UpdateTransformation();
            UpdateMaterial();
        }

        protected override void Hide()
        {
            // When the surface is already inactive and not animating, Hide finishes at once.
            if (!gameObject.activeSelf && !rotAnim.Processing)
            {
                FinishHide();
                return;
            }

            // Clearing this first stops UpdateMaterial from reapplying Equal during the closing
            // animation.
            shown = false;

            rotAnim.StartAnimation(
                Quaternion.Euler(0f, 0f, 0f), o2.transform.localRotation,
                Curve.NonLinear, animationTime);

            rotAnim.OnFinish = FinishHide;
        }

        private void FinishHide()
        {
            OnHideDone();
            // After hiding, every material under the body switches its stencil comparison to
            // NotEqual.
            baseBody.transform.UpdateSharedMaterialRecursively((x) =>
            {
                x.SetInt("_StencilInteriorComp", (int)CompareFunction.NotEqual);
            });
        }

        protected override void UpdateMaterial()
        {
            if (shown)
            {
                baseBody.transform.UpdateSharedMaterialRecursively((x) =>
                {
                    x.SetInt("_StencilInteriorComp", (int)CompareFunction.Equal);
                    x.SetFloat("_Opacity", opacity);
                });
            }
        }

        protected override void Update()
        {
            base.Update();

            // Runs every frame, so o2 follows the animation and otherwise holds whatever rotation
            // rotAnim returns.
            o2.transform.localRotation = rotAnim.Update(Time.deltaTime);

            UpdateMaterial();
        }

        #region IsReady and Resources

        /// <summary>
        /// -1 means not requested or unloaded. 0 to 3 counts the loaded resources: two meshes and
        /// one texture.
        /// </summary>
        int countLoaded = -1;

        protected LodResource<Mesh> mesh1;
        protected LodResource<Mesh> mesh2;

        protected LodResource<Texture> tex1;
        protected LodResource<Texture> tex2;

        public override bool IsReady
        {
            get { return countLoaded == 3; }
        }

        public override void LoadResources()
        {
            // Repeat calls do nothing until UnloadResources resets the counter to -1.
            if (countLoaded < 0)
            {
                countLoaded = 0;

                var modelPathPrefix = PathManager.InteriorSurfacePathPrefix();
                ResourceSourceType sourceType = PathManager.UseStreamingAssets ? ResourceSourceType.StreamingAssets : ResourceSourceType.Resources;

                Action<LodResource<Mesh>> meshAction = (meshRes) =>
                {
                    // Drops results that arrive after UnloadResources has reset the counter, and
                    // null results.
                    if (countLoaded < 0 || meshRes == null)
                        return;

                    mesh1 = meshRes;
                    o1.GetComponent<MeshFilter>().mesh = meshRes.Asset;
                    countLoaded++;
                };

                // Loads the mesh named by the object's tag plus '0' from the Interiors folder. The
                // delegate passed here keeps its value after meshAction is reassigned below.
                var worker = LodResourceLoader.MainLoader.EnqueueLoadMeshAsync(Path.Combine(modelPathPrefix, Path.Combine("Interiors", solarObject.tag + '0')), null, meshAction, sourceType);

                // When the loader reports the work as already complete, the action is invoked here
                // with the loaded resource.
                if (worker.IsCompleted)
                {
                    meshAction(worker.LoadedResource);
                }

                // Reassigning the local swaps in the second mesh's handler. The first request
                // keeps the delegate it was given.
                meshAction = (meshRes) =>
                {
                    if (countLoaded < 0 || meshRes == null)
                        return;

                    mesh2 = meshRes;
                    o2.GetComponent<MeshFilter>().mesh = meshRes.Asset;
                    countLoaded++;
                };

                worker = LodResourceLoader.MainLoader.EnqueueLoadMeshAsync(Path.Combine(modelPathPrefix, Path.Combine("Interiors", solarObject.tag + '1')), null, meshAction, sourceType);

                if (worker.IsCompleted)
                {
                    meshAction(worker.LoadedResource);
                }

                Action<LodResource<Texture>> textureAction = (textureRes) =>
                {
                    if (countLoaded < 0 || textureRes == null)
                        return;

                    tex1 = textureRes;

                    // The texture goes into material slot 1 of both models.
                    o1Renderer.materials[1].mainTexture = textureRes.Asset;
                    o2Renderer.materials[1].mainTexture = textureRes.Asset;

                    //try to get glass
                    if (o1Renderer.materials.Length > 2)
                    {
                        o1Renderer.materials[2].mainTexture = textureRes.Asset;
                    }

                    countLoaded++;
                };

                // Texture path is Interiors/Textures under the prefix, named by the object's tag.
                var worker2 = LodResourceLoader.MainLoader.LoadTextureAsync(Path.Combine(modelPathPrefix, Path.Combine("Interiors/Textures", solarObject.tag)), null, textureAction, sourceType);

                if (worker2.IsCompleted)
                {
                    textureAction(worker2.LoadedResource);
                }
            }
        }

        public override void UnloadResources()
        {
            // Late load callbacks see -1 and are ignored. The mesh filters keep their current
            // meshes.
            countLoaded = -1;

            mesh1 = null;
            mesh2 = null;
            tex1 = null;
            tex2 = null;
        }

        /// <summary>
        /// Both transformation hooks are empty, so base-class transformation updates do nothing for
        /// this surface.
        /// </summary>
        public override void UpdateTransformation(Matrix4x4 mvp) { }

        protected override void UpdateTransformation() { }

        #endregion    
    }
}
