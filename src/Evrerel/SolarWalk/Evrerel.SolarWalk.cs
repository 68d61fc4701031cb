/*
 * Declares the shared vocabulary for a calendar and interface layer: event kinds, infographic item
 * kinds, slider states, and a formatter contract that turns calendar events and categories into
 * names, dates, descriptions and icons. It holds no state or logic.
 */
namespace Evrerel.SolarWalk
{
	/// <summary>
	/// Every member has an explicit value, so reordering or inserting names does not change the
	/// stored numbers.
	/// </summary>
	public enum EventType { Custom = 0, Rise = 1, Set = 2, Culmination = 3, NewMoon = 4, FullMoon = 5, IridiumFlare = 6, AboveHorizon = 7, MeteorShower = 8, Equinox = 9, Solstice = 10, LunarEclipse = 11, PartialLunarEclipse = 12, PenumbralLunarEclipse = 13, AnnularSolarEclipse = 14, HybridSolarEclipse = 15, TotalSolarEclipse = 16, Occultation = 17, Opposition = 18, ClosestApproach = 19, Passes = 20, NEW_ADDED_EVENTS = 21, SolarEclipse = 22, AstronautBirthday = 23, AstronomerBirthday = 24, Anniversary = 25, Perihelion = 26, Conjunction = 27, Elongation = 28, InternationalAstronomyHolidays = 29, FirstQuarterMoon = 30, LastQuarterMoon = 31, MoonAtApogee = 32, MoonAtPerigee = 33, SpacecraftLaunch = 34, OrbitInsertion = 35, SpacecraftFlyby = 36, SpacecraftLanding = 37, SpacecraftLastContact = 38, SpacecraftFailure = 39, NewInvestigationDone = 40, Discovery = 41, NewPhotoReleased = 42 };
	/// <summary>
	/// Icons take a pixel scale, so one formatter can serve different display densities.
	/// IsGrayedOut applies to events only.
	/// </summary>
	public interface ICalendarFormatter { string FormatName(CalendarEvent e); string FormatDate(CalendarEvent e); MaterialSubregion GetIcon(CalendarEvent e, float pixelScale); string FormatDescription(CalendarEvent e); string FormatName(CalendarCategory c); MaterialSubregion GetIcon(CalendarCategory c, float pixelScale); string FormatDescription(CalendarCategory c); bool IsGrayedOut(CalendarEvent e); }
	public enum InfographicsItemType { Image = 0, Text = 1 };
	/// <summary>
	/// OPEN is an alias of OPENED, so both equal 0.
	/// </summary>
	public enum SliderState { OPENED = 0, OPEN = OPENED, CLOSED = 1, HIDDEN = 2, OPEN2HIDE = 3, OPEN2CLOSE = 4, CLOSE2HIDE = 5, HIDE2OPEN = 6, CLOSE2OPEN = 7, HIDE2CLOSE = 8 };
}
namespace mset
{
	public enum ColorMode { RGB8 = 0, RGBM8 = 1, RGBE8 = 2 };
	public enum ColorModeLabel { LDR = 0, HDR = 1 };
	public enum Corner { TopLeft = 0, TopRight = 1, BottomLeft = 2, BottomRight = 3 };
	/// <summary>
	/// Lower numbers mean higher quality; custom sits outside that order.
	/// </summary>
	public enum Quality { ultra = 0, high = 1, medium = 2, low = 3, custom = 4 };
	/// <summary>
	/// Each value is the base-2 exponent of the size, for example _256 = 8 because 2^8 = 256.
	/// </summary>
	public enum TexSize { _16 = 4, _32 = 5, _64 = 6, _128 = 7, _256 = 8, _512 = 9, _1024 = 10 };
}
