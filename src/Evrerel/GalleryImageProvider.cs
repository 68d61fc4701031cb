/*
 * Supplies gallery pictures to the PictureProvider base by resolving object tags to gallery
 * folders and choosing which stored image size to request. Tag lookups go through the
 * GalleryProvider. The asynchronous form requests tags first and then folder media, while the
 * synchronous form reads folder ids the provider already has. Size selection compares each stored
 * width with the longer screen side, or with targetThumbWidth for thumbnails, and returns the
 * result as "WIDTHxHEIGHT". Placeholder images are picked from four bundled resources using a
 * similar size measure.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Evrerel.MathLib;

namespace Evrerel
{
    public class GalleryImageProvider : PictureProvider
    {
        /// <summary>
        /// Width the thumbnail pass aims for. With the default of 1, the narrowest stored size
        /// wins.
        /// </summary>
        public int targetThumbWidth = 1; // pixels

        public GalleryImageProvider(GalleryProvider galleryProvider)
        {
            this.galleryProvider = galleryProvider;
        }

        private GalleryImageProvider() : base()
        {
        }

        /// <summary>
        /// Returns all media (image) data for a given tag. It will request gallery tags first, and then the gallery folder media
        /// </summary>
        public void MediaListByObjectTag(string tag, Action<List<string>> mediaListUpdated)
        {
            this.galleryProvider.RequestGalleryTags(delegate(Dictionary<string,string> tags)
            {
                // An unknown tag still invokes the callback with an empty list, so callers always
                // get a reply.
                if (tags.ContainsKey(tag))
                {
                    this.galleryProvider.RequestGalleryFolderMedia(tags[tag], delegate(List<string> mediaList)
                    {
                        mediaListUpdated(mediaList);
                    });
                }
                else
                {
                    mediaListUpdated(new List<string>());
                }
            });
        }

        /// <summary>
        /// Returns all media (image) data for a given tag.
        /// </summary>
        public List<string> MediaListByObjectTag(string tag)
        {
            List<string> file = null;
            string folderId = galleryProvider.getFolderId(tag);
            if (folderId != null)
            {
                file = galleryProvider.getFolderMedia(folderId);
            }
            // Covers both an unknown tag and a folder with no media list, so the result is never
            // null.
            if (file == null)
            {
                file = new List<string>();
            }
            return file;
        }

        protected override string imageAttachment(Evrerel.Service.Gallery.MediaItem picData, bool isThumb)
        {
            Vector2I? useSize = null;
            Vector2I? otherSize = null;
            int screenSize = System.Math.Max(UnityEngine.Screen.width, UnityEngine.Screen.height);
            float aspectRatio = (float)(screenSize) / (float)System.Math.Min(UnityEngine.Screen.width, UnityEngine.Screen.height);
            // Picks the size whose width is closest to the longer screen side; because of <=, a
            // later size at equal distance replaces an earlier one. For example, on a 1920x1080
            // screen with sizes 1024x768 and 2048x1536, the distances are 896 and 128, so
            // 2048x1536 is chosen. If sizes is empty, useSize stays null and reading its Value
            // throws InvalidOperationException.
            foreach(Vector2I size in picData.sizes)
            {
                int sizeDiff = System.Math.Abs(size.x - screenSize);
                float aspectDiff = System.Math.Abs((float)(size.x) / (float)(size.y) - aspectRatio);
                if (!useSize.HasValue || sizeDiff <= System.Math.Abs(useSize.Value.x - screenSize))
                {
                    useSize = size;
                }
                if (!otherSize.HasValue || sizeDiff < System.Math.Abs(otherSize.Value.x - screenSize))
                {
                    otherSize = size;
                }
            }
            if (isThumb)
            {
                // For thumb we would like to use thumb size with the same aspect ratio as full-size image
                aspectRatio = (float)(useSize.Value.x) / (float)(useSize.Value.y);
                screenSize = targetThumbWidth;
                // Use the same code to find that size
                foreach(Vector2I size in picData.sizes)
                {
                    int sizeDiff = System.Math.Abs(size.x - screenSize);
                    float aspectDiff = System.Math.Abs((float)(size.x) / (float)(size.y) - aspectRatio);
                    if (!useSize.HasValue || sizeDiff <= System.Math.Abs(useSize.Value.x - screenSize))
                    {
                        useSize = size;
                    }
                    if (!otherSize.HasValue || sizeDiff < System.Math.Abs(otherSize.Value.x - screenSize))
                    {
                        otherSize = size;
                    }
                }
                if (!useSize.HasValue)
                {
                    useSize = otherSize;
                }
            }
            return useSize.Value.x.ToString() + "x" + useSize.Value.y.ToString();
        }

        public override string dummyResourcePath(bool isThumb)
        {
            // Thumbnails measure 200 scaled by Utils.PixelScale(1), and full images measure the
            // longer screen side. For example, a 1280x720 screen gives 1280, which passes every
            // threshold and yields dummy_1024.
            float size = isThumb ? Utils.PixelScale(1) * 200f : System.Math.Max(Screen.width, Screen.height);
            if (size < 158f)
            {
                return "Textures/Gallery/dummy_" + 142;
            }
            if (size < 320f)
            {
                return "Textures/Gallery/dummy_" + 210;
            }
            if (size < 768f)
            {
                return "Textures/Gallery/dummy_" + 480;
            }
            return "Textures/Gallery/dummy_" + 1024;
        }
    }
}
