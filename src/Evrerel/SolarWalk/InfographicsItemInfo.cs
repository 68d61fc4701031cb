/*
 * Holds one entry: its name (the image lookup key), row type, localized label and value.
 */
namespace Evrerel.SolarWalk
{
    public class InfographicsItemInfo
    {
        public string Name { get; set; }
        public InfographicsItemType Type { get; set; }
        public string LocalizedName { get; set; }
        public string LocalizedValue { get; set; }
    }
}
