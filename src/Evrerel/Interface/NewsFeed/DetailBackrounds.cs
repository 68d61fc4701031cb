namespace Evrerel.Interface.NewsFeed
{
    /// <summary>
    /// The background of the picture area behind a news item's texts: as high as the detail list's
    /// spacer row, it fades in as the texts scroll up over the picture.
    /// </summary>
    public class DetailBackrounds : Control
    {
        public void SetFakeItemSpace(float space)
        {
            DesignSize.y = space;
        }

        /// <summary>
        /// 0 with the texts at rest, 1 once they cover the picture.
        /// </summary>
        public void SetOffset(float offset)
        {
            alpha = offset;
        }
    }
}
