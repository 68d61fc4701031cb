/*
 * Describes one gallery picture: its id, available pixel sizes, a map from attachment id to MIME
 * type, and text fields. The helper methods turn that MIME type into a file extension, or into a
 * content type that defaults to JPEG.
 */
using System;
using System.Collections.Generic;
using Evrerel.MathLib;

namespace Evrerel
{
    public class GalleryPictureData
    {
        public string id;
        public Evrerel.MathLib.Vector2I[] sizes;
        public Dictionary<string, string> types;
        public string name;
        public string description;
        public string copyright;

        public string Extension(string attachmentId)
        {
            string ext = string.Empty;
            // An attachment id missing from types throws KeyNotFoundException here and in
            // ContentType.
            string mimeType = types[attachmentId];
            // The subtype becomes the extension, so "image/png" gives ".png". An empty type gives
            // ".jpeg", and any other type gives an empty string.
            if (mimeType.StartsWith("video/"))
            {
                ext = mimeType.Replace("video/", ".");
            }
            else if (mimeType.StartsWith("image/"))
            {
                ext = mimeType.Replace("image/", ".");
            }
            else if (mimeType.Equals(string.Empty))
            {
                ext = ".jpeg";
            }
            return ext;
        }

        public string ContentType(string attachmentId)
        {
            if (string.IsNullOrEmpty(types[attachmentId]))
            {
                return "image/jpeg";
            }
            return types[attachmentId];
        }

        public GalleryPictureData(string id, Vector2I[] sizes, Dictionary<string, string> types, string name, string description, string copyrightURL)
        {
            this.id = id;
            // Copies into a new array and dictionary so later changes to the caller's containers
            // do not reach this object.
            this.sizes = new Vector2I[sizes.Length];
            for (int i = 0; i < sizes.Length; i++)
            {
                this.sizes[i] = sizes[i];
            }
            this.types = new Dictionary<string, string>();
            foreach (string key in types.Keys)
            {
                this.types[key] = types[key];
            }
            this.name = name;
            this.description = description;
            this.copyright = copyrightURL;
        }
    }
}
