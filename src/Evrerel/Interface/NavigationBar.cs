namespace Evrerel.Interface
{
    /// <summary>
    /// The bar with a view's title and its back and action buttons; it takes the taps that fall
    /// between them.
    /// </summary>
    public class NavigationBar : Control
    {
        public NavigationBar()
        {
            MouseControl = true;
        }

        /// <summary>
        /// Lays the bar and its buttons out at once, so their sizes can be read before the next
        /// layout pass.
        /// </summary>
        public void ForceInit()
        {
            ProceedLayout();
        }
    }
}
