/*
 * Supplies media lists for a tag from a gallery provider, and for each picture picks the stored
 * size closest to the screen or the thumbnail width, plus a placeholder texture path. The size
 * choice returns a "widthxheight" string that the base class uses for the image attachment.
 */
using System;
using System.Collections.Generic;
using Evrerel.MathLib;
using Evrerel.Service.Gallery;
using UnityEngine;


namespace Evrerel {
	public class CalendarImageProvider : PictureProvider{

        public CalendarImageProvider(GalleryProvider galleryProvider) => this.galleryProvider = galleryProvider;

        private CalendarImageProvider() {
        }
		
		/// <summary>
		/// Asks for the tag-to-folder map first, then for that folder's media. An unknown tag
		/// answers with an empty list through the same callback.
		/// </summary>
		public void MediaListByObjectTag (string tag, Action<List<string>> mediaListUpdated) {
			galleryProvider.RequestGalleryTags (tags => {
				if (tags.ContainsKey (tag)) {
					galleryProvider.RequestGalleryFolderMedia (tags [tag], mediaList => {
						mediaListUpdated (mediaList);
					});
				} else {
					mediaListUpdated (new List<string> ());
				}
			});
		}

		/// <summary>
		/// A missing folder id or null media list both become an empty list, so callers never get
		/// null.
		/// </summary>
		public List<string> MediaListByObjectTag (string tag) {
			List<string> mediaList = null;
			var galleryId = galleryProvider.getFolderId (tag);
			if (galleryId != null) {
				mediaList = galleryProvider.getFolderMedia (galleryId);	
			}

            if (mediaList == null) {
				mediaList = new List<string> ();
			}
			return mediaList;
		}

        public int targetThumbWidth = 1;

        protected override string imageAttachment (MediaItem picData, bool isThumb) {
			Vector2I? bestSize = null;
			Vector2I? backupSize = null;
			
			// Picks the size whose width is closest to the longer screen side, with ties going to
			// the later entry. For example, on a 1080x1920 screen, widths 1024 and 2048 differ by
			// 896 and 128, so 2048 wins.
			int targetWidth = Math.Max(Screen.width, Screen.height);
			float targetAspect = (float)targetWidth / Math.Min(Screen.width, Screen.height);
			foreach (var size in picData.Sizes) {
                int widthDifference = Math.Abs (size.x - targetWidth);
                float aspectDif = Math.Abs((float)size.x / size.y - targetAspect);

                if (bestSize == null || widthDifference <= Math.Abs(bestSize.Value.x - targetWidth)) {
                    bestSize = size;
                }
                if (backupSize != null && widthDifference >= Math.Abs(backupSize.Value.x - targetWidth)) continue;

                backupSize = size;
			}

            if (bestSize == null) {
                bestSize = backupSize;
            }

            // Reruns the same search against targetThumbWidth. An empty Sizes list leaves bestSize
            // null, and .Value then throws.
            if (isThumb) {
		        targetAspect = (float) bestSize.Value.x / bestSize.Value.y;
				targetWidth = targetThumbWidth;
				foreach (var size in picData.Sizes) {
					int widthDifference = Math.Abs (size.x - targetWidth);
					float aspectDif = Math.Abs((float) size.x / size.y - targetAspect);

					if (bestSize == null || widthDifference <= Math.Abs(bestSize.Value.x - targetWidth)) {
						bestSize = size;
					}
					if (backupSize != null && widthDifference >= Math.Abs(backupSize.Value.x - targetWidth)) continue;

					backupSize = size;
				}

				if (bestSize == null) {
					bestSize = backupSize;
				}
			}

            Debug.LogError("bestSize = " + bestSize.Value.x + " " + bestSize.Value.y + " " + picData.ID);
            return bestSize.Value.x + "x" + bestSize.Value.y;
		}

		public override string dummyResourcePath (bool isThumb) {
            // For example, a PixelScale of 1.25 gives 250, which returns dummy_210. A 1920-pixel
            // screen returns dummy_1024.
            float targetWidth = isThumb ? Utils.PixelScale (1) * 200f : Math.Max(Screen.width, Screen.height);
			
			if (targetWidth < 158) {
				return "Textures/Gallery/dummy_" + 142;
			} else if (targetWidth < 320) {
				return "Textures/Gallery/dummy_" + 210;
			} else if (targetWidth < 768) {
				return "Textures/Gallery/dummy_" + 480;
			} else {
				return "Textures/Gallery/dummy_" + 1024;
			}
		}
	}
}
