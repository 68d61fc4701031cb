namespace Evrerel.Interface
{
    /// <summary>
    /// The place of a web page in the interface. There is no browser here: it keeps the address it
    /// was given and whether it would be shown.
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
