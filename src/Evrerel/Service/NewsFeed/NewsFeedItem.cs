using System;

namespace Evrerel.Service.NewsFeed
{
    /// <summary>
    /// One news item: its texts in the original language and in the user's, its picture (a
    /// gallery media id), an optional video and its links.
    /// </summary>
    public class NewsFeedItem
    {
        public string ShortID { get; set; }
        public DateTime Date { get; set; }

        /// <summary>
        /// In the user's language; the same as the original when there is no translation.
        /// </summary>
        public string Name { get; set; }
        public string Description { get; set; }

        public string OriginalName { get; set; }
        public string OriginalDescription { get; set; }

        public string MediaID { get; set; }
        public string VideoURL { get; set; }
        public string ShareURL { get; set; }
        public string Copyright { get; set; }
        public MediaLink[] Links { get; set; }

        /// <summary>
        /// Only an item with an address can be shared.
        /// </summary>
        public bool CanBeShared
        {
            get { return !string.IsNullOrEmpty(ShareURL); }
        }
    }
}
