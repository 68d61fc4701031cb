using System;
using System.IO;
using UnityEngine;

namespace Evrerel.Interface.NewsFeed
{
    /// <summary>
    /// The picture of a news item, a media of the gallery server shown in imageSprite by ImageMode.
    /// It shows the provider's placeholder until the chosen size is on disk (downloaded once), then
    /// the image; subclasses add their effects to both through the post-effect methods. The picture
    /// is (re)loaded in the next frame after Initialize or IsThumb change.
    /// </summary>
    public class NewsFeedPicture : Control
    {
        [SerializeField]
        private Sprite _imageSprite;

        protected GalleryImageProvider pictureProvider;

        protected bool isThumb;

        private string imageId;

        private bool needsLoad;

        private Texture2D texture;

        private Material imageMaterial;

        /// <summary>
        /// Raised when the image has been loaded, so the owner can fit its size.
        /// </summary>
        public event Action imageUpdated;

        public ScaleMode ImageMode { get; set; }

        public Sprite imageSprite
        {
            get { return _imageSprite; }
        }

        /// <summary>
        /// The material the loaded image is drawn with; null until an image has been loaded.
        /// </summary>
        public Material ImageMaterial
        {
            get { return imageMaterial; }
        }

        public string ImageId
        {
            get { return imageId; }
        }

        public bool IsThumb
        {
            get { return isThumb; }
            set
            {
                if (value != isThumb)
                {
                    isThumb = value;
                    needsLoad = true;
                }
            }
        }

        /// <summary>
        /// The loaded image's size in pixels; zero until it is loaded.
        /// </summary>
        public Vector2 ImageSize
        {
            get { return texture == null ? Vector2.zero : new Vector2(texture.width, texture.height); }
        }

        public void Initialize(GalleryImageProvider provider, string imageId)
        {
            pictureProvider = provider;
            DestroyTexture();
            this.imageId = imageId;
            needsLoad = true;
        }

        private void Update()
        {
            if (needsLoad)
            {
                needsLoad = false;
                Load();
            }
        }

        private void Load()
        {
            if (imageId == null)
            {
                _imageSprite.SetMaterial(null);
                return;
            }

            string path = pictureProvider.imagePath(imageId, isThumb);
            if (path != null && File.Exists(path))
            {
                DestroyTexture();
                texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                texture.LoadImage(File.ReadAllBytes(path));
                if (imageMaterial == null)
                {
                    imageMaterial = new Material(Shader.Find("Unlit/Transparent"));
                }
                _imageSprite.SetTexture(texture, imageMaterial);
                ImagePostEffect(texture);
                if (imageUpdated != null)
                {
                    imageUpdated();
                }
                return;
            }

            _imageSprite.SetMaterial(pictureProvider.DummyMaterial(isThumb));
            DummyPostEffect();
            string id = imageId;
            bool thumb = isThumb;
            pictureProvider.RequestImage(id, thumb, delegate(bool loaded)
            {
                // A picture destroyed or given another image meanwhile ignores the download.
                if (loaded && this != null && id == imageId && thumb == isThumb)
                {
                    Load();
                }
            });
        }

        public void DestroyTexture()
        {
            if (texture != null)
            {
                DestroyPostEffect();
                Destroy(texture);
                texture = null;
            }
        }

        protected virtual void DummyPostEffect()
        {
        }

        protected virtual void ImagePostEffect(Texture2D texture)
        {
        }

        protected virtual void DestroyPostEffect()
        {
        }

        /// <summary>
        /// Sizes the image sprite to the loaded image: fitted inside the control (ASPECT_FIT) or
        /// filling it.
        /// </summary>
        public override void OnLayout()
        {
            base.OnLayout();
            Vector2 imageSize = ImageSize;
            if (imageSize.x == 0 || imageSize.y == 0)
            {
                return;
            }
            float fit = Mathf.Min(size.x / imageSize.x, size.y / imageSize.y);
            float fill = Mathf.Max(size.x / imageSize.x, size.y / imageSize.y);
            _imageSprite.DesignSize = imageSize * (ImageMode == ScaleMode.ASPECT_FIT ? fit : fill);
        }
    }
}
