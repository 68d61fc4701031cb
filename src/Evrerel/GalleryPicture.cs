using System;
using System.IO;
using Evrerel.Interface;
using UnityEngine;

namespace Evrerel
{
    /// <summary>
    /// A picture of the gallery server. It shows its provider's placeholder until the chosen size
    /// of ImageId is on disk (downloaded once), then the image. The picture is (re)loaded in the
    /// next frame after ImageId or IsThumb change, so a caller sets both before anything loads.
    /// </summary>
    public class GalleryPicture : Control
    {
        [SerializeField]
        Evrerel.Interface.Sprite _imageSprite;

        PictureProvider _pictureProvider;
        string _imageId;
        bool _isThumb;
        bool _needsLoad;
        Texture2D _texture;
        Material _imageMaterial;

        /// <summary>
        /// Raised when the image has been loaded, so the owner can fit its size.
        /// </summary>
        public event Action imageUpdated;

        public ScaleMode ImageMode { get; set; }

        /// <summary>
        /// From 0 to 1: from filling the control to fitting in it (modes other than ASPECT_FIT).
        /// </summary>
        public float modeProgress { get; set; }

        public bool mouseControl
        {
            get { return MouseControl; }
            set { MouseControl = value; }
        }

        public void Initialize(PictureProvider provider, string imageId)
        {
            _pictureProvider = provider;
            _imageId = null;
            ImageId = imageId;
        }

        public string ImageId
        {
            get { return _imageId; }
            set
            {
                if (value != _imageId)
                {
                    _imageId = value;
                    DestroyTexture();
                    _needsLoad = true;
                }
            }
        }

        public bool IsThumb
        {
            get { return _isThumb; }
            set
            {
                if (value != _isThumb)
                {
                    _isThumb = value;
                    _needsLoad = true;
                }
            }
        }

        /// <summary>
        /// The loaded image's size in pixels; zero until it is loaded.
        /// </summary>
        public Vector2 ImageSize
        {
            get { return _texture == null ? Vector2.zero : new Vector2(_texture.width, _texture.height); }
        }

        public bool HasMedia
        {
            get { return _texture != null; }
        }

        void Update()
        {
            if (_needsLoad)
            {
                _needsLoad = false;
                Load();
            }
        }

        void Load()
        {
            if (_pictureProvider == null || _imageId == null)
            {
                _imageSprite.SetMaterial(null);
                return;
            }

            string path = _pictureProvider.imagePath(_imageId, _isThumb);
            if (path != null && File.Exists(path))
            {
                DestroyTexture();
                _texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                _texture.LoadImage(File.ReadAllBytes(path));
                if (_imageMaterial == null)
                {
                    _imageMaterial = new Material(Shader.Find("Unlit/Transparent"));
                }
                _imageSprite.SetTexture(_texture, _imageMaterial);
                OnLayout();
                if (imageUpdated != null)
                {
                    imageUpdated();
                }
                return;
            }

            _imageSprite.SetMaterial(_pictureProvider.DummyMaterial(_isThumb));
            string id = _imageId;
            bool isThumb = _isThumb;
            _pictureProvider.RequestImage(id, isThumb, delegate(bool loaded)
            {
                // A picture destroyed or given another image meanwhile ignores the download.
                if (loaded && this != null && id == _imageId && isThumb == _isThumb)
                {
                    Load();
                }
            });
        }

        public void DestroyTexture()
        {
            if (_texture != null)
            {
                Destroy(_texture);
                _texture = null;
            }
        }

        /// <summary>
        /// Sizes the image sprite to the shown texture by ImageMode and modeProgress; the calendar
        /// info mode keeps the picture's top.
        /// </summary>
        public override void OnLayout()
        {
            base.OnLayout();

            Texture shown = _texture != null ? _texture : (_imageSprite.material != null ? _imageSprite.material.mainTexture : null);
            if (shown == null || shown.width == 0 || shown.height == 0)
            {
                return;
            }
            Vector2 imageSize = new Vector2(shown.width, shown.height);
            float fit = Mathf.Min(size.x / imageSize.x, size.y / imageSize.y);
            float fill = Mathf.Max(size.x / imageSize.x, size.y / imageSize.y);
            float scale = ImageMode == ScaleMode.ASPECT_FIT ? fit : Mathf.Lerp(fill, fit, modeProgress);
            _imageSprite.Anchor = new Control.anchor[] { Control.anchor.CENTER, ImageMode == ScaleMode.ASPECT_FILL_TO_FIT_CALINFO ? Control.anchor.MAX_SIDE : Control.anchor.CENTER };
            _imageSprite.DesignSize = imageSize * scale;
        }
    }
}
