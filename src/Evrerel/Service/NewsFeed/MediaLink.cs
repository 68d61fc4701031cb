namespace Evrerel.Service.NewsFeed
{
    /// <summary>
    /// A link of a news item; the related ones are offered as buttons under the news text.
    /// </summary>
    public class MediaLink
    {
        public string Title { get; set; }
        public string Url { get; set; }
        public bool IsRelated { get; set; }
    }
}
