namespace Evrerel.Interface
{
    /// <summary>
    /// Style keys for a row's title, comment and icon; null keeps the row's own.
    /// </summary>
    public class SearchColorTags
    {
        public SearchColorTags(string titleColorTag, string commentColorTag, string iconColorTag)
        {
            TitleColorTag = titleColorTag;
            CommentColorTag = commentColorTag;
            IconColorTag = iconColorTag;
        }

        public string TitleColorTag { get; private set; }
        public string CommentColorTag { get; private set; }
        public string IconColorTag { get; private set; }
    }
}
