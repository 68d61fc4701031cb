using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Evrerel.MathLib;
using Evrerel.Network;
using Evrerel.Service.Gallery;
using Evrerel.Sky;
using UnityEngine;

namespace Evrerel
{
    /// <summary>
    /// The gallery server: its index (object tags to folders, folders to their pictures, each
    /// picture's data) and the picture files. The index is read from the cached copy of the last
    /// download and refreshed from the server on the first request of a run.
    /// </summary>
    public class GalleryProvider
    {
        static GalleryProvider _instance;

        public static GalleryProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GalleryProvider();
                }
                return _instance;
            }
        }

        /// <summary>
        /// This machine's server (stubs/servers) unless the environment variable GALLERY_SERVER_URL
        /// names another. It serves gallery.txt and each picture size as "&lt;picture id&gt;/&lt;WIDTHxHEIGHT&gt;".
        /// </summary>
        string serverUrl = Environment.GetEnvironmentVariable("GALLERY_SERVER_URL") ?? "http://localhost:8765/gallery/";

        Dictionary<string, string> _tags = new Dictionary<string, string>();
        Dictionary<string, List<string>> _folders = new Dictionary<string, List<string>>();
        Dictionary<string, MediaItem> _media = new Dictionary<string, MediaItem>();

        bool _indexUpdated;
        Action _indexRequested;

        public string CacheDir
        {
            get { return Path.Combine(Application.temporaryCachePath, "Gallery"); }
        }

        string IndexPath
        {
            get { return Path.Combine(CacheDir, "gallery.txt"); }
        }

        GalleryProvider()
        {
            LoadIndex();
        }

        /// <summary>
        /// {"tags": {tag: folder id}, "folders": {folder id: [picture id]}, "media": {picture id:
        /// {"name", "description", "copyright", "shareURL", "attachments": {"WIDTHxHEIGHT": content type}}}}
        /// </summary>
        void LoadIndex()
        {
            var index = MiniJSON.Json.Deserialize(Utils.LoadTextFromStreamingAssets(IndexPath)) as Dictionary<string, object>;
            if (index == null)
            {
                return;
            }

            _tags = ((Dictionary<string, object>)index["tags"]).ToDictionary(p => p.Key, p => (string)p.Value);
            _folders = ((Dictionary<string, object>)index["folders"]).ToDictionary(p => p.Key, p => ((List<object>)p.Value).Cast<string>().ToList());
            _media = new Dictionary<string, MediaItem>();
            foreach (var pair in (Dictionary<string, object>)index["media"])
            {
                var data = (Dictionary<string, object>)pair.Value;
                var types = ((Dictionary<string, object>)data["attachments"]).ToDictionary(p => p.Key, p => (string)p.Value);
                var sizes = types.Keys.Select(attachment => attachment.Split('x')).Select(wh => new Vector2I(int.Parse(wh[0]), int.Parse(wh[1]))).ToArray();
                _media[pair.Key] = new MediaItem(pair.Key, sizes, types, data["name"] as string, data["description"] as string, data["copyright"] as string, data["shareURL"] as string);
            }
        }

        /// <summary>
        /// Calls back once the index is refreshed from the server, or at once when it already was in
        /// this run. A failed download leaves the cached index and is tried again on the next request.
        /// </summary>
        void RequestIndex(Action completion)
        {
            if (_indexUpdated)
            {
                completion();
                return;
            }

            bool downloading = _indexRequested != null;
            _indexRequested += completion;
            if (downloading)
            {
                return;
            }

            DownloadFile.LoadWithDate(new Uri(serverUrl + "gallery.txt"), IndexPath, delegate(DownloadFile.DownloadStatus status)
            {
                if (status == DownloadFile.DownloadStatus.Completed)
                {
                    LoadIndex();
                }
                _indexUpdated = status == DownloadFile.DownloadStatus.Completed || status == DownloadFile.DownloadStatus.NotModified;

                var requested = _indexRequested;
                _indexRequested = null;
                requested();
            }, false);
        }

        public void RequestGalleryTags(Action<Dictionary<string, string>> completion)
        {
            RequestIndex(() => completion(_tags));
        }

        /// <summary>
        /// An unknown folder gives an empty list.
        /// </summary>
        public void RequestGalleryFolderMedia(string folderId, Action<List<string>> completion)
        {
            RequestIndex(() => completion(getFolderMedia(folderId) ?? new List<string>()));
        }

        /// <summary>
        /// The folder of the object tag in the index at hand; null when there is none.
        /// </summary>
        public string getFolderId(string tag)
        {
            return _tags.GetOrElse(tag, null);
        }

        /// <summary>
        /// The picture ids of the folder in the index at hand; null for an unknown folder.
        /// </summary>
        public List<string> getFolderMedia(string folderId)
        {
            return _folders.GetOrElse(folderId, null);
        }

        /// <summary>
        /// The picture's data in the index at hand; null for an unknown picture.
        /// </summary>
        public MediaItem GetMedia(string id)
        {
            return _media.GetOrElse(id, null);
        }

        /// <summary>
        /// Calls back with the picture's data once the index is refreshed; not at all for a picture
        /// the server does not have.
        /// </summary>
        public void RequestMedia(string id, Action<MediaItem> completion)
        {
            RequestIndex(delegate
            {
                var media = GetMedia(id);
                if (media != null)
                {
                    completion(media);
                }
            });
        }

        /// <summary>
        /// Downloads one stored size of a picture to path; calls back whether the file is there.
        /// </summary>
        public void LoadImage(string id, string attachment, string path, Action<bool> completion)
        {
            DownloadFile.Load(new Uri(serverUrl + Uri.EscapeDataString(id) + "/" + attachment), path, delegate(DownloadFile.DownloadStatus status)
            {
                completion(status == DownloadFile.DownloadStatus.Completed);
            }, false);
        }
    }
}
