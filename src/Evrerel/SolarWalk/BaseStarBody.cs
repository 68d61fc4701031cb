/*
 * Gives a star body a color palette chosen by its spectral type and pushes that palette into its
 * surface, corona and prominence layers. Init runs the base body setup and then applies the
 * palette. A change to spectralType takes effect only when SpectralTypeUpdated runs again.
 */
using UnityEngine;
using Evrerel.Sky;
using Evrerel.MathLib;

namespace Evrerel.SolarWalk
{
    public class BaseStarBody : SolarBody
    {
	    private ColorSettings colorSettings;

	    [SerializeField]
	    public SkyUtils.SpectralType spectralType = SkyUtils.SpectralType.G;

	    public override void Init (SolarObject solarObject, IBodyProvider bodyObject, TransparentSorter sorter = null)
	    {
		    base.Init(solarObject, bodyObject, sorter);

		    SpectralTypeUpdated();
	    }

	    /// <summary>
	    /// The three Vector3 values feed the NewStarSurface detail, second detail and activity
	    /// inputs; the two Colors become the corona and prominence main colors.
	    /// </summary>
	    private struct ColorSettings
	    {
		    public Vector3 detailColor;
		    public Vector3 detail2Color;
		    public Vector3 activityColor;

		    public Color coronaColor;
		    public Color prominenceColor;
	    }

	    private ColorSettings GetColorSettings(SkyUtils.SpectralType t) {
		    // Byte-style colors are divided by 255 to reach Unity's 0–1 range. Color division
		    // scales all four channels, so the extra /4 also lowers prominence alpha. For example,
		    // O gives a corona of (0.094, 0.341, 1, 1) and prominences of (0.024, 0.085, 0.25,
		    // 0.25).
		    switch (t)
		    {
			    case SkyUtils.SpectralType.O:
				    return new ColorSettings {
					    detailColor 	= new Vector3(1, 3, 1),
					    detail2Color 	= new Vector3(0, 0, 14),
					    activityColor 	= new Vector3(0.4f, 1f, 2f),

					    coronaColor = new Color(24, 87, 255, 255) / 255,
					    prominenceColor = new Color(24, 87, 255, 255) / 255 / 4
				    };
			    case SkyUtils.SpectralType.B:
				    return new ColorSettings {
					    detailColor 	= new Vector3(1, 5, 5),
					    detail2Color 	= new Vector3(0, 0, 1),
					    activityColor 	= new Vector3(0.4f, 0.8f, 2f),

					    coronaColor = new Color(66, 121, 255, 255) / 255,
					    prominenceColor = new Color(66, 121, 255, 255) / 255 / 4
				    };
			    case SkyUtils.SpectralType.A:
				    return new ColorSettings {
					    detailColor 	= new Vector3(5, 5, 5),
					    detail2Color 	= new Vector3(0, 0.1f, 0.3f),
					    activityColor 	= new Vector3(1.1f, 1.8f, 3.0f),

					    coronaColor = new Color(75, 151, 255, 255) / 255,
					    prominenceColor = new Color(142, 183, 253, 255) / 255 / 4
				    };
			    case SkyUtils.SpectralType.F:
				    return new ColorSettings {
					    detailColor 	= new Vector3(11, 15, 12),
					    detail2Color 	= new Vector3(0.2f, 0.02f, 0),
					    activityColor 	= new Vector3(1.8f, 1.1f, 1),

					    coronaColor = new Color(255, 208, 178, 255) / 255,
					    prominenceColor = new Color(255, 255, 205, 255) / 255 / 4
				    };
			    case SkyUtils.SpectralType.G:
				    return new ColorSettings {
					    detailColor 	= new Vector3(14, 4, 0.8f),
					    detail2Color 	= new Vector3(0.05f, 0.05f, 0),
					    activityColor 	= new Vector3(7f, 2f, 0.4f),

					    coronaColor = new Color(1f, 0.45f, 0f),
					    prominenceColor = new Color(1f, 0.45f, 0f) / 4
				    };
			    case SkyUtils.SpectralType.K:
				    return new ColorSettings {
					    detailColor 	= new Vector3(16, 4, 0.8f),
					    detail2Color 	= new Vector3(0, 0, 0),
					    activityColor 	= new Vector3(7f, 2f, 0.4f),

					    coronaColor = new Color(1f, 0.45f, 0f),
					    prominenceColor = new Color(1f, 0.45f, 0f) / 4
				    };
			    // Catches M and any other value. Prominences here are one third of the corona
			    // color, alpha included.
			    default: //SkyUtils.SpectralType.M:
				    return new ColorSettings {
					    detailColor 	= new Vector3(1, 3, 0.3f),
					    detail2Color 	= new Vector3(1, 0, 0),
					    activityColor 	= new Vector3(0.9f, 0.7f, 0.1f),

					    coronaColor = new Color(1f, 0.3f, 0f),
					    prominenceColor = new Color(1f, 0.3f, 0f) / 3
				    };
		    }
	    }

	    /// <summary>
	    /// Looks up each layer by name and skips any that is missing or of another type, so the
	    /// remaining layers are still recolored.
	    /// </summary>
	    public void SpectralTypeUpdated()
	    {
		    colorSettings = GetColorSettings(spectralType);

		    var newStar = GetSurface("Sun2") as NewStarSurface;
		    if (newStar != null) {
			    newStar.detailColor		= colorSettings.detailColor;
			    newStar.detail2Color	= colorSettings.detail2Color;
			    newStar.activityColor	= colorSettings.activityColor;
			    // Only this layer gets an explicit refresh; corona and prominences just receive a
			    // new mainColor.
			    newStar.UpdateColors();
		    }

		    var corona = GetSurface("Corona") as CoronaSurface;
		    if (corona != null) {
			    corona.mainColor = colorSettings.coronaColor;
		    }

		    var prom = GetSurface("Prominences") as ProminencesSurface;
		    if (prom != null) {
			    prom.mainColor = colorSettings.prominenceColor;
		    }
	    }

	    /// <summary>
	    /// Empty and with no base call, so a color-mode change leaves the spectral palette as it
	    /// is.
	    /// </summary>
	    protected override void ColorModeChanged ()
	    {
	    }
    }
}
