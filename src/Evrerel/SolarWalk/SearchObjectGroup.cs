/*
 * Stands in as one sky object for a whole group of objects of a single type, so a search item can
 * point at the group. Its name serves both as its tag and as the localization key for its Title.
 * Its type chooses the icon texture, or the icon path from IconName, under
 * Textures/Interface/Search. Its magnitude is a fixed value.
 */
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    /// <summary>
    /// A group of object of the same type (mostly used for dwarf, asteroids and comets)
    /// </summary>
    public class SearchObjectGroup : SkyObject
    {
        private SkyObjectType _type;

        public SearchObjectGroup(string name, SkyObjectType t)
        {
            this.name = name;
            this._type = t;
        }

        public override SkyObjectType type
        {
            get { return _type; }
        }

        public override string tag
        {
            get { return name; }
        }

        public override string Title
        {
            get
            {
                // The localized title is cached after the first read. It is only looked up again
                // if Localize returned null.
                if (title == null)
                {
                    title = Localization.Localize(tag, "name");
                }
                return title;
            }
        }

        public override Texture Icon
        {
            get
            {
                // For example, a PixelScale of 2 or more gives "@2x", so an asteroid group loads
                // "Textures/Interface/Search/Asteroids/Asteroid@2x", while 1.5 loads the plain
                // name. The Satellite branch never appends the suffix.
                var scale = Utils.PixelScale() >= 2f ? "@2x" : string.Empty;

                if (type == SkyObjectType.Asteroid)
                    return Resources.Load("Textures/Interface/Search/Asteroids/Asteroid" + scale) as Texture;
                if (type == SkyObjectType.Comet)
                    return Resources.Load("Textures/Interface/Search/Other/Comet" + scale) as Texture;
                if (type == SkyObjectType.Dwarf)
                    return Resources.Load("Textures/Interface/Search/Dwarfs/Dwarf" + scale) as Texture;
                if (type == SkyObjectType.MeteorShower)
                    return Resources.Load("Textures/Interface/Search/Other/MeteorShower" + scale) as Texture;
                if (type == SkyObjectType.Satellite)
                    return Resources.Load("Textures/Interface/Search/Other/Satellites") as Texture;
                // An Other-type group whose name starts with "UNLOCK" gets a null icon here and
                // the base IconName below. Any other Other-type group uses the Search texture.
                if (type == SkyObjectType.Other)
                    return name.StartsWith("UNLOCK") ? null : Resources.Load("Textures/Interface/Search/Other/Search" + scale) as Texture;
                return null;
            }
        }


        public override string IconName
        {
            get
            {
                if (type == SkyObjectType.Asteroid)
                    return "Asteroids/Asteroid";
                if (type == SkyObjectType.Comet)
                    return "Other/Comet";
                if (type == SkyObjectType.Dwarf)
                    return "Dwarfs/Dwarf";
                if (type == SkyObjectType.MeteorShower)
                    return "Other/MeteorShower";
                if (type == SkyObjectType.Satellite)
                    return "Other/Satellites";
                if (type == SkyObjectType.Other && !name.StartsWith("UNLOCK"))
                    return "Other/Search";
                return base.IconName;
            }
        }

        /// <summary>
        /// Returns 99.9 whatever sun, date or navigator is passed; nothing is computed.
        /// </summary>
        public override float GetMagnitude(SkyObject sun, double JD, INavigator navigator)
        {
            return 99.9f;
        }
    }
}
