/*
 * Provides the asteroid and comet kinds of small solar objects. Each reports a type identifier and
 * its search-icon names, and loads its icon texture from Unity Resources, choosing the "@2x"
 * variant when the pixel scale is at least 2. Asteroids try a texture named after the object and
 * fall back to a generic one, while comets always use the generic comet texture.
 */
using UnityEngine;
using Evrerel.Sky;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Sky
{
    public class AsteroidSolarObject : SmallSolarObject
    {
        public AsteroidSolarObject(EllipticalObject elliptical, BaseSolarObject baseObject) : base(elliptical, baseObject) { }

        public override string TypeIdentifier
        {
            get { return "Asteroids"; }
        }

        public override Texture Icon
        {
            get
            {
                string suff = Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty;
                Texture iconT = Resources.Load("Textures/Interface/Search/Asteroids/" + baseObject.Name + suff) as Texture;
                // An asteroid with no texture of its own gets the generic asteroid icon at the
                // same scale.
                if (iconT == null)
                {
                    iconT = Resources.Load("Textures/Interface/Search/Asteroids/" + "Asteroid" + suff) as Texture;
                }
                return iconT;
            }
        }

        public override string IconName
        {
            get
            {
                // The per-object icon name is built from the tag, and DefaultIconName gives the
                // generic fallback.
                return "Asteroids/" + tag;
            }
        }

        public override string DefaultIconName
        {
            get
            {
                return "Asteroids/Asteroid";
            }
        }
    }

    public class CometSolarObject : SmallSolarObject
    {
        public CometSolarObject(EllipticalObject elliptical, BaseSolarObject baseObject) : base(elliptical, baseObject) { }

        public override string TypeIdentifier
        {
            get { return "Comets"; }
        }

        public override Texture Icon
        {
            get
            {
                string suff = Utils.PixelScale(1) >= 2 ? "@2x" : string.Empty;
                Texture iconT = Resources.Load("Textures/Interface/Search/Other/" + "Comet" + suff) as Texture;
                return iconT;
            }
        }

        public override string IconName
        {
            get
            {
                // Comet names live under "Comets/", but the default icon lives under "Other/".
                return "Comets/" + tag;
            }
        }

        public override string DefaultIconName
        {
            get
            {
                return "Other/Comet";
            }
        }
    }
}
