namespace Evrerel.Interface
{
    /// <summary>
    /// The bar with a view's title and its back and action buttons.
    /// </summary>
    public class NavigationBar : Control
    {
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
