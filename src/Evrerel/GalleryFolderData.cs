/*
 * Holds one gallery folder node: its id, sort key, display name, links to its parent and
 * subfolders, and the id's path split into components.
 */
using System;
using System.Collections.Generic;

namespace Evrerel
{
    public class GalleryFolderData
    {
        public GalleryFolderData(string id, string sortOrderValue, string name)
        {
            this.id = id;
            this.sortOrderValue = sortOrderValue;
            this.name = name;
            parentFolder = null;
            subFolders = new List<GalleryFolderData>();
            // The id is URL-escaped. For example, "a%20b/c" unescapes to "a b/c" and splits into
            // "a b" and "c".
            string unescapedId = Uri.UnescapeDataString(id);
            pathComponents = new List<string>(unescapedId.Split('/'));
        }

        public List<string> pathComponents;

        public GalleryFolderData parentFolder;

        public List<GalleryFolderData> subFolders;

        public string id;

        public string sortOrderValue;

        public string name;
    }
}
