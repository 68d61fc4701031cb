namespace Evrerel.Interface
{
    /// <summary>
    /// A clipping panel whose content fades out over the given widths at its edges (design units).
    /// </summary>
    public class FadeClippingPanel : ClippingPanel
    {
        public float leftFade;
        public float rightFade;
        public float topFade;
        public float bottomFade;
    }
}
