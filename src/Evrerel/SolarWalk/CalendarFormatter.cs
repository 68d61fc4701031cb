/*
 * Formats calendar events and categories for display: names and descriptions pass through
 * unchanged, dates appear in local time in the device's 12- or 24-hour style, and icons come back
 * as subregions of one icon material. That material is loaded per pixel scale and cached, and each
 * icon rectangle is scaled by the same factor. IsGrayedOut decides from access level, date window
 * and locked sky objects whether an event shows as unavailable.
 */
using UnityEngine;
using Evrerel.Sky;

namespace Evrerel.SolarWalk
{
public class CalendarFormatter : ICalendarFormatter
{
	Material _iconMaterial;

	float _iconScale;

	/// <summary>
	/// Read once when the formatter is created; this instance does not see a later change of the
	/// device setting.
	/// </summary>
	bool _is12HourFormat = Device.Is12HourFormat;

	public CalendarFormatter ()
	{
	}

	void LoadMaterialIfNeeded (float pixelScale)
	{
		// Reloads only on first use or when the scale differs from the cached one. The invariant
		// culture keeps a suffix such as "@1.5" the same on every locale.
		if (_iconMaterial == null || pixelScale != _iconScale) {
			_iconMaterial = Resources.Load<Material> ("Materials/Interface/Calendar/CalendarIcons@" + pixelScale.ToString (System.Globalization.CultureInfo.InvariantCulture));
			_iconScale = pixelScale;
		}
	}

	static Rect ScaleRect (Rect r, float s)
	{
		return new Rect (r.x * s, r.y * s, r.width * s, r.height * s);
	}

	string ICalendarFormatter.FormatName (CalendarEvent e)
	{
		return e.Name;
	}

	string ICalendarFormatter.FormatDate (CalendarEvent e)
	{
		// StartDate must have a value, because Nullable.Value throws otherwise. The 12-hour
		// pattern adds the AM/PM designator.
		return (e.StartDate.Value.LocalDate ()).ToString (_is12HourFormat ? "MMM d, yyyy h:mm tt" : "MMM d, yyyy H:mm");
	}

	string ICalendarFormatter.FormatName (CalendarCategory c)
	{
		return c.Name;
	}

	MaterialSubregion ICalendarFormatter.GetIcon (CalendarEvent e, float pixelScale)
	{
		LoadMaterialIfNeeded (pixelScale);
		return new MaterialSubregion (_iconMaterial, ScaleRect (e.IconRect, pixelScale));
	}

	MaterialSubregion ICalendarFormatter.GetIcon (CalendarCategory c, float pixelScale)
	{
		LoadMaterialIfNeeded (pixelScale);
		return new MaterialSubregion (_iconMaterial, ScaleRect (c.IconRect, pixelScale));
	}

	string ICalendarFormatter.FormatDescription (CalendarEvent e)
	{
		return e.Description;
	}

	string ICalendarFormatter.FormatDescription (CalendarCategory c)
	{
		return c.Description;
	}

	/// <summary>
	/// Checks run in a fixed order. Premium access that is granted or not configured never grays an
	/// event out, while denied base access always does; only after that are the date and locked
	/// objects checked.
	/// </summary>
	bool ICalendarFormatter.IsGrayedOut (CalendarEvent e)
	{
		if (Unlocker.PremiumAccessEnabled == null || Unlocker.PremiumAccessEnabled ()) {
			return false;
		}
		if (Unlocker.BaseAccessEnabled != null && !Unlocker.BaseAccessEnabled ()) {
			return true;
		}

		if (e.StartDate == null) {
			return true;
		}
		var today = TimeUtils.GetNowJD ();

		// An event that has already started, or that starts more than 30.0 past now on the
		// TimeUtils.GetNowJD scale, is grayed.
		if (e.StartDate.Value < today || e.StartDate.Value > today + 30.0) {
			return true;
		}

		var selectedObject = e.SelectedObject;
		if (selectedObject != null && selectedObject.IsLocked ()) {
			return true;
		}
		var relatedObjects = e.ObjectIDs;
		if (relatedObjects != null) {
			foreach (string id in relatedObjects) {
				selectedObject = CalendarProvider.GetSkyObjectByObjectId (id);
				if (selectedObject != null && selectedObject.IsLocked ()) {
					return true;
				}
			}
		}

		return false;
	}
}
}
