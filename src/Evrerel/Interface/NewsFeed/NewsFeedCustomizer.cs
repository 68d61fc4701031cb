using UnityEngine;
using Evrerel.Service.NewsFeed;

namespace Evrerel.Interface.NewsFeed
{
    /// <summary>
    /// An app's own way of showing a news item's copyright and links, used by the detail view in
    /// place of its own when one is set (NewsFeedDetailInfo.customizer).
    /// </summary>
    public abstract class NewsFeedCustomizer
    {
        public abstract string FormatCopyright(NewsFeedItem item);

        /// <summary>
        /// Fills the link buttons (hiding the unused ones); iconPrefabs are the icons a link may show.
        /// </summary>
        public abstract void SetLinks(NewsFeedItem item, Button[] buttons, GameObject[] iconPrefabs);
    }
}
