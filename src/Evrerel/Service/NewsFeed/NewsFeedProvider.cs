using UnityEngine;

namespace Evrerel.Service.NewsFeed
{
    /// <summary>
    /// The news feed's services: the pictures of the news (media of the gallery server) and the
    /// opening of the news links.
    /// </summary>
    public class NewsFeedProvider
    {
        public GalleryImageProvider ImageProvider { get; private set; }

        private NewsFeedProvider()
        {
            ImageProvider = new GalleryImageProvider(GalleryProvider.Instance);
        }

        /// <summary>
        /// Opens a link of a news item; source tells where it was tapped and loggingTag which link.
        /// </summary>
        public static void OpenUrl(string url, string source, string loggingTag)
        {
            Analytics.LogEvent("NewsFeed", source, loggingTag);
            Application.OpenURL(url);
        }
    }
}
