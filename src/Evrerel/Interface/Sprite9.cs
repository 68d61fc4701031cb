namespace Evrerel.Interface
{
    /// <summary>
    /// A sprite stretched by nine slices, so its corners keep their size; it lays out as a Sprite.
    /// </summary>
    public class Sprite9 : Sprite
    {
    }
}
