/*
 * A named group of satellites with a localization key for its title and a list that callers fill
 * after construction.
 */
using System.Collections.Generic;

namespace Evrerel.Sky
{
    public class SatellitesCategory
    {
        public string name;
        public string localizedName;
        public string Title { get { return Localization.Localize(localizedName, "name"); } }
        public List<SatelliteSolarObject> satellites;

        public SatellitesCategory(string name, string localizedName)
        {
            this.name = name;
            this.localizedName = localizedName;
            satellites = new List<SatelliteSolarObject>();
        }

        /// <summary>
        /// Compares by name alone, so lists and keys may differ; null gives false.
        /// </summary>
        public bool Equals(SatellitesCategory category)
        {
            if (category == null)
            {
                return false;
            }
            return name.Equals(category.name);
        }
    }
}
