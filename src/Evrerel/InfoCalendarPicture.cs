namespace Evrerel
{
    /// <summary>
    /// The header picture of a calendar event in the info panel; modeProgress follows the event
    /// text's scroll, so the picture shrinks from filling its place as the text moves up.
    /// </summary>
    public class InfoCalendarPicture : GalleryPicture
    {
    }
}
