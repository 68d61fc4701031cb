namespace Evrerel.Interface
{
    /// <summary>
    /// How a picture fills its control: fitted inside, or filling it (the calendar info variant keeps
    /// the picture's top).
    /// </summary>
    public enum ScaleMode
    {
        ASPECT_FIT,
        ASPECT_FILL_TO_FIT,
        ASPECT_FILL_TO_FIT_CALINFO
    }
}
