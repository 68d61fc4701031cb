namespace Evrerel.Interface
{
    /// <summary>
    /// The rectangle that clips a list's content, drawn on the layer named layerName: outside it
    /// the content is neither shown nor tapped.
    /// </summary>
    public class ClippingPanel : Control
    {
        public string layerName = "Default";
    }
}
