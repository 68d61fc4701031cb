/*
 * Adds a blurred copy of the news picture under the sharp one and crossfades between them. Each
 * time the base class shows a dummy or loaded image, UpdateBlur renders a downsampled, repeatedly
 * blurred RenderTexture that the second sprite displays. OnLayout crops both sprites alike to fill
 * the control. It also uses modeProgress, set from outside, to fade the sharp sprite out and ease
 * the crop factor from 1.1 to 1.0.
 */
using System;
using UnityEngine;
using Evrerel.Service.Gallery;

namespace Evrerel.Interface.NewsFeed
{
    public class NewsFeedDetailPicture : NewsFeedPicture
    {
        [SerializeField]
        private Sprite blurImageSprite;

        [SerializeField]
        private Shader blurShader;

        /// <summary>
        /// Integer divisor for the blur texture size; e.g. 1920 × 1080 divided by 6 gives 320 ×
        /// 180.
        /// </summary>
        public int downsample = 6;

        public int blurIterations = 2;

        public float blurSize = 0.01f;

        private Material blurMaterial;

        /// <summary>
        /// Owned here: released and destroyed before each replacement.
        /// </summary>
        private RenderTexture blurTexture;

        /// <summary>
        /// Runs from 0 to 1; it lowers the sharp sprite's alpha and scales its crop.
        /// </summary>
        public float modeProgress;

        /// <summary>
        /// Copies tex into a fresh small texture, then runs blurIterations passes. Each pass
        /// renders with shader pass 1 into a temporary and with pass 2 back. A null tex leaves the
        /// previous blur texture in place and returns it.
        /// </summary>
        private RenderTexture UpdateBlur(Texture tex)
        {
            if (tex != null)
            {
                int width = tex.width / this.downsample;
                int height = tex.height / this.downsample;
                if (this.blurTexture != null)
                {
                    this.blurTexture.Release();
                    UnityEngine.Object.Destroy(this.blurTexture);
                }
                this.blurTexture = new RenderTexture(width, height, 0);
                this.blurTexture.Create();
                Graphics.Blit(tex, this.blurTexture);
                RenderTexture temporary = RenderTexture.GetTemporary(width, height, 0);
                for (int i = 0; i < this.blurIterations; i++)
                {
                    // The spread grows by one each iteration: 0.01 × 320 = 3.2 on the first pass
                    // over a 320-wide texture, and 4.2 on the second.
                    this.blurMaterial.SetVector("_Parameter", new Vector4(this.blurSize * width + i, this.blurSize * height + i, 0f, 1f));
                    this.blurMaterial.mainTexture = this.blurTexture;
                    Graphics.Blit(this.blurTexture, temporary, this.blurMaterial, 1);
                    // Tells Unity the texture is overwritten without being cleared first, which it
                    // can otherwise warn about.
                    this.blurTexture.MarkRestoreExpected();
                    this.blurMaterial.mainTexture = temporary;
                    Graphics.Blit(temporary, this.blurTexture, this.blurMaterial, 2);
                    temporary.MarkRestoreExpected();
                }
                RenderTexture.ReleaseTemporary(temporary);
            }
            return this.blurTexture;
        }

        public override void Awake()
        {
            // UpdateBlur depends on this material, so it is made before the base class
            // initializes.
            this.blurMaterial = new Material(this.blurShader);
            base.Awake();
        }

        protected override void DummyPostEffect()
        {
            base.DummyPostEffect();
            this.UpdateBlur(this.pictureProvider.DummyMaterial(this.isThumb).mainTexture);
            this.blurImageSprite.SetMaterial(this.pictureProvider.DummyMaterial(this.isThumb));
            this.blurImageSprite.SetTexture(this.blurTexture, null);
        }

        protected override void ImagePostEffect(Texture2D texture)
        {
            base.ImagePostEffect(texture);
            this.UpdateBlur(texture);
            this.blurImageSprite.SetMaterial(this.ImageMaterial);
            this.blurImageSprite.SetTexture(this.blurTexture, null);
        }

        protected override void DestroyPostEffect()
        {
            if (this.blurImageSprite != null)
            {
                MeshRenderer component = this.blurImageSprite.gameObject.GetComponent<MeshRenderer>();
                // The main texture is destroyed only when the material's name starts with the
                // image material's name.
                if (component != null && component.material != null && component.material.name.StartsWith(this.ImageMaterial.name) && component.material.mainTexture != null)
                {
                    UnityEngine.Object.Destroy(component.material.mainTexture);
                }
            }
        }

        public override void OnLayout()
        {
            base.OnLayout();
            // Skipped until there is a sprite, a material and non-zero image and control sizes;
            // this keeps the ratios below from dividing by zero.
            if (this.imageSprite != null && this.imageSprite.material != null && this.ImageSize != Vector2.zero && this.size != Vector2.zero)
            {
                float ratioX = this.ImageSize.x / this.size.x;
                float ratioY = this.ImageSize.y / this.size.y;
                float minRatio = Math.Min(ratioX, ratioY);
                // Fills the control while keeping the image's aspect. Example: a 1600 × 900 image
                // in a 400 × 300 control gives ratios 4 and 3, so uv_size is (1.33, 1) × 1.1 at
                // progress 0 and × 1.0 at progress 1. The offsets then centre that window.
                Vector2 uvSize = new Vector2(ratioX / minRatio, ratioY / minRatio) * (1.1f - 0.1f * this.modeProgress);
                this.imageSprite.uv_size = uvSize;
                this.imageSprite.uv_left = (uvSize.x - 1f) / 2f;
                this.imageSprite.uv_top = (uvSize.y - 1f) / 2f;
                this.imageSprite.Anchor = new Control.anchor[]
                {
                    Control.anchor.CENTER,
                    Control.anchor.CENTER
                };
                // Works out to the control size divided by PixelScale.
                this.imageSprite.DesignSize = new Vector2(this.ImageSize.x / ratioX, this.ImageSize.y / ratioY) / this.PixelScale;
                this.imageSprite.alpha = 1f - this.modeProgress;
                this.imageSprite.UpdateMesh();
                this.imageSprite.alpha = 1f - this.modeProgress;
                // The blurred sprite copies the same crop and size and stays fully opaque.
                if (this.blurImageSprite != null && this.blurImageSprite.material != null)
                {
                    this.blurImageSprite.uv_size = this.imageSprite.uv_size;
                    this.blurImageSprite.uv_left = this.imageSprite.uv_left;
                    this.blurImageSprite.uv_top = this.imageSprite.uv_top;
                    this.blurImageSprite.Anchor = this.imageSprite.Anchor;
                    this.blurImageSprite.DesignSize = this.imageSprite.DesignSize;
                    this.blurImageSprite.UpdateMesh();
                    this.blurImageSprite.alpha = 1f;
                }
            }
        }
    }
}
