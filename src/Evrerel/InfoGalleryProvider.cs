namespace Evrerel
{
    /// <summary>
    /// The pictures of the info panel's gallery section and its full-screen gallery: the gallery
    /// server's folder of the shown object, with the sizes and placeholders of GalleryImageProvider.
    /// </summary>
    public class InfoGalleryProvider : GalleryImageProvider
    {
        public InfoGalleryProvider(GalleryProvider galleryProvider) : base(galleryProvider)
        {
        }
    }
}
