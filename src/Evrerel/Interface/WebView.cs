// Stands in for the web-view plug-in, the in-app browser: it keeps the address it was given and
// whether the page would be shown, and shows nothing.
namespace Evrerel.Interface
{
    /// <summary>
    /// The place of a web page in the interface.
    /// </summary>
    public class WebView : Control
    {
        bool visible;

        public string URL { get; private set; }

        public bool IsVisible
        {
            get { return visible && isActiveAndEnabled; }
        }

        /// <summary>
        /// Starts empty and hidden.
        /// </summary>
        public void Init()
        {
            URL = null;
            visible = false;
        }

        public void LoadURL(string url)
        {
            URL = url;
        }

        public void SetVisibility(bool value)
        {
            visible = value;
        }
    }
}
