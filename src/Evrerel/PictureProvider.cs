using System;
using System.Collections.Generic;
using System.IO;
using Evrerel.Service.Gallery;
using UnityEngine;

namespace Evrerel
{
    /// <summary>
    /// Gives the pictures of the gallery server to the picture controls: each picture's data, which
    /// stored size to show, the file it is downloaded to, and the placeholder shown until then.
    /// Subclasses choose the size and the placeholder.
    /// </summary>
    public abstract class PictureProvider
    {
        public GalleryProvider galleryProvider;

        readonly Dictionary<string, Material> _dummyMaterials = new Dictionary<string, Material>();

        /// <summary>
        /// The Resources path of the placeholder texture.
        /// </summary>
        public abstract string dummyResourcePath(bool isThumb);

        /// <summary>
        /// The stored size to show, as its attachment name "WIDTHxHEIGHT".
        /// </summary>
        protected abstract string imageAttachment(MediaItem picData, bool isThumb);

        public MediaItem mediaData(string id)
        {
            return galleryProvider.GetMedia(id);
        }

        public void mediaData(string id, Action<MediaItem> completion)
        {
            galleryProvider.RequestMedia(id, completion);
        }

        /// <summary>
        /// The file the picture's chosen size is downloaded to; null while its data is unknown.
        /// </summary>
        public string imagePath(string id, bool isThumb)
        {
            var media = mediaData(id);
            if (media == null)
            {
                return null;
            }
            string attachment = imageAttachment(media, isThumb);
            return Path.Combine(galleryProvider.CacheDir, id, attachment + media.Extension(attachment));
        }

        public string imageContentType(string id, bool isThumb)
        {
            var media = mediaData(id);
            return media.ContentType(imageAttachment(media, isThumb));
        }

        /// <summary>
        /// Calls back true once the picture's chosen size is on disk at imagePath (downloaded if it
        /// was not), false when the download fails; not at all for a picture the server does not have.
        /// </summary>
        public void RequestImage(string id, bool isThumb, Action<bool> completion)
        {
            mediaData(id, delegate(MediaItem media)
            {
                string path = imagePath(id, isThumb);
                if (File.Exists(path))
                {
                    completion(true);
                    return;
                }
                galleryProvider.LoadImage(id, imageAttachment(media, isThumb), path, completion);
            });
        }

        /// <summary>
        /// A material showing the placeholder texture, one per texture.
        /// </summary>
        public Material DummyMaterial(bool isThumb)
        {
            string path = dummyResourcePath(isThumb);
            Material material;
            if (!_dummyMaterials.TryGetValue(path, out material))
            {
                material = new Material(Shader.Find("Unlit/Transparent"));
                material.mainTexture = Resources.Load<Texture2D>(path);
                _dummyMaterials[path] = material;
            }
            return material;
        }
    }
}
