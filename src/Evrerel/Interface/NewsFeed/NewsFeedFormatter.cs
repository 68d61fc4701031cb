using System;
using Evrerel.Service.NewsFeed;

namespace Evrerel.Interface.NewsFeed
{
    /// <summary>
    /// The texts a news item and its links show.
    /// </summary>
    public static class NewsFeedFormatter
    {
        public static string FormatName(NewsFeedItem item)
        {
            return item.Name;
        }

        public static string FormatOriginalName(NewsFeedItem item)
        {
            return item.OriginalName;
        }

        public static string FormatDescription(NewsFeedItem item)
        {
            return item.Description;
        }

        public static string FormatOriginalDescription(NewsFeedItem item)
        {
            return item.OriginalDescription;
        }

        /// <summary>
        /// Whether the item has a translation that differs from its original texts.
        /// </summary>
        public static bool IsTranslated(NewsFeedItem item)
        {
            return item.Name != item.OriginalName || item.Description != item.OriginalDescription;
        }

        public static string FormatDate(NewsFeedItem item)
        {
            return item.Date.ToString("MMM d, yyyy");
        }

        public static string FormatLinkTitle(MediaLink link)
        {
            return link.Title;
        }

        /// <summary>
        /// The icon key of a link, from its URL scheme: "starwalk2://..." gives "StarWalk2", a link
        /// into another app its scheme; a web link has no icon (null).
        /// </summary>
        public static string FormatIcon(MediaLink link)
        {
            Uri uri;
            if (!Uri.TryCreate(link.Url, UriKind.Absolute, out uri) || uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
            {
                return null;
            }
            return uri.Scheme == "starwalk2" ? "StarWalk2" : uri.Scheme;
        }
    }
}
