/*
 * Wraps a SkyObject as a search item. The first read of displayName, comment, itemImage, name or
 * optionalParam fills it from the object and caches it in the base property; an explicit set
 * overrides it. Search texts come from the object's Search list when that list is non-null.
 * Otherwise setting displayName seeds the list with that name. Icons try the object's icon name
 * first and then its default.
 */
using System.Collections.Generic;
using UnityEngine;
using Evrerel.Interface;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
    /// <summary>
    /// Simple search item that can contain any SkyObject.
    /// Automatically took care of image loading (if image not exist)
    /// </summary>
    public class SolarWalkSearchItem : SearchItem
    {
        public SolarWalkSearchItem(SkyObject skyObject, bool isAccessible, bool isSelectable, SelectTime selectTime)
        {
            SkyObject = skyObject;
            SelectTime = selectTime;
            this.isAccessible = isAccessible;
            this.isSelectable = isSelectable;
            // A null SkyObject is accepted here. Then itemImage, name and optionalParam stay
            // unfilled, while comment, displayName and IsEnabledInOrrery need the object unless
            // their values were set beforehand.
            var searchTexts = SkyObject != null ? SkyObject.Search : null;
            if (searchTexts != null)
                this.searchTexts = searchTexts;
        }

        public SkyObject SkyObject { get; set; }

        public SelectTime SelectTime { get; private set; }

        public bool IsEnabledInOrrery
        {
            get { return SkyObject.IsEnabledInOrrery(); }
        }

        public override string comment
        {
            get
            {
                // A star's comment is the localized visual magnitude tag, a space and its
                // magnitude. For example, tag text T and magnitude 1.5 give "T 1.5". Other objects
                // use their own Comment.
                if (base.comment == null)
                    base.comment = SkyObject is Star
                        ? string.Format("{0} {1}", Localization.Localize("VISUAL_MAGNITUDE_TAG_NAME", "infotags"), ((Star)SkyObject).magnitude)
                        : SkyObject.Comment;

                return base.comment;
            }
            set { base.comment = value; }
        }

        public override string displayName
        {
            get
            {
                if (base.displayName == null)
                {
                    // A satellite's name is built by SatelliteSolarObject.GetSearchName from its
                    // name and idString, rather than from its Title.
                    if (SkyObject is SatelliteSolarObject)
                    {
                        base.displayName = SatelliteSolarObject.GetSearchName(SkyObject.name,
                            (SkyObject as SatelliteSolarObject).idString);
                    }
                    else
                    {
                        base.displayName = SkyObject.Title;
                    }
                }
                return base.displayName;
            }
            set
            {
                base.displayName = value;
                // The list is only created when none exists. When searchTexts came from
                // SkyObject.Search, the assigned name is not added to it.
                if (searchTexts == null)
                {
                    searchTexts = new List<string>();
                    searchTexts.Add(value);
                }
            }
        }

        public override Texture itemImage
        {
            get
            {
                if (base.itemImage == null && SkyObject != null)
                {
                    base.itemImage = GetIcon(SkyObject);
                }
                return base.itemImage;
            }
            set { base.itemImage = value; }
        }

        public override string name
        {
            get
            {
                if (base.name == null && SkyObject != null)
                    base.name = SkyObject.name;
                return base.name;
            }
            set { base.name = value; }
        }

        public override object optionalParam
        {
            get
            {
                // Goes through this class's own setter. If SkyObject is null, the value stays null
                // and the check repeats on every read.
                if (base.optionalParam == null)
                    optionalParam = SkyObject;
                return base.optionalParam;
            }
            set { base.optionalParam = value; }
        }

        /// <summary>
        /// Search for a texture from resources by texture name.
        /// </summary>
        /// <param name="name">texture name</param>
        private static Texture LoadIcon(string name)
        {
            var scale = Utils.PixelScale() >= 2f ? "@2x" : string.Empty;
            // For example, "Other/Comet" on a screen scale of 2 loads
            // "Textures/Interface/Search/Other/Comet@2x". Resources.Load gives null when no such
            // texture exists.
            return Resources.Load<Texture>(string.Format("Textures/Interface/Search/{0}{1}", name, scale));
        }


        private static Texture GetIcon(SkyObject skyObject)
        {
            // A null from the first load makes ?? fall back to the object's DefaultIconName.
            return LoadIcon(skyObject.GetIconName()) ?? LoadIcon(skyObject.DefaultIconName);
        }
    }
}
