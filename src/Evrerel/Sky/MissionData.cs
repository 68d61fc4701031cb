using System;
using System.Collections.Generic;

namespace Evrerel.Sky
{
	/// <summary>
	/// A mission or a satellite of the mission list (StreamingAssets/Missions/Missions.json): its
	/// dates (Julian), launch site, icon, the objects it is linked to with their time windows and,
	/// for a craft that is drawn, the orbit its builder starts from. A mission's tag is its id
	/// (id 0 is "Santa").
	/// </summary>
	public class MissionData
	{
		public int id { get; private set; }
		public string name { get; private set; }
		/// <summary>
		/// "Mission" or "Satellite".
		/// </summary>
		public string type { get; private set; }
		/// <summary>
		/// The icon under Textures/Interface/Search.
		/// </summary>
		public string Icon { get; private set; }
		public double launchJD { get; private set; }
		public double stopJD { get; set; }
		public int launchSiteID { get; private set; }
		public List<ObjectLink> tagLinks { get; private set; }
		/// <summary>
		/// Null for an entry that is not drawn (a satellite: its orbit comes from its category).
		/// </summary>
		public OrbitData OrbitData { get; private set; }

		public string Tag
		{
			get { return id == 0 ? "Santa" : id.ToString(); }
		}

		public MissionData(Dictionary<string, object> entry)
		{
			id = (int)Number(entry, "id");
			name = (string)entry["name"];
			type = (string)entry["type"];
			Icon = entry.ContainsKey("icon") ? (string)entry["icon"] : null;
			// Santa's entry is dated in one year: the sleigh flies on the same days of every year.
			DateTime launch = TimeUtils.JDToUTC(Number(entry, "launchJD"));
			double shift = id == 0 ? (launch.AddYears(DateTime.Now.Year - launch.Year) - launch).TotalDays : 0;
			launchJD = Number(entry, "launchJD") + shift;
			stopJD = entry.ContainsKey("stopJD") ? Number(entry, "stopJD") + shift : double.PositiveInfinity;
			launchSiteID = (int)Number(entry, "launchSiteID");
			tagLinks = new List<ObjectLink>();
			if (entry.ContainsKey("links"))
			{
				foreach (Dictionary<string, object> link in (List<object>)entry["links"])
				{
					tagLinks.Add(new ObjectLink { objID = (string)link["obj"], startJD = Number(link, "start") + shift, endJD = Number(link, "end") + shift });
				}
			}
			var orbit = entry.ContainsKey("orbit") ? (Dictionary<string, object>)entry["orbit"] : null;
			if (orbit != null)
			{
				OrbitData = new OrbitData {
					Kind = (OrbitKind)Enum.Parse(typeof(OrbitKind), (string)orbit["Kind"]),
					ParentID = (int)Number(orbit, "ParentID"),
					Epoch = Number(orbit, "Epoch"),
					Period = Number(orbit, "Period"),
					SemiMajorAxis = Number(orbit, "SemiMajorAxis"),
					Eccentricity = Number(orbit, "Eccentricity"),
					Inclination = Number(orbit, "Inclination"),
					AscendingNode = Number(orbit, "AscendingNode"),
					ArgOfPericenter = Number(orbit, "ArgOfPericenter"),
					MeanAnomaly = Number(orbit, "MeanAnomaly"),
					Latitude = Number(orbit, "Latitude"),
					Longitude = Number(orbit, "Longitude"),
					Orbit = Number(orbit, "Orbit")
				};
			}
		}

		/// <summary>
		/// A number of the entry; 0 when it is absent.
		/// </summary>
		static double Number(Dictionary<string, object> entry, string key)
		{
			object value;
			return entry.TryGetValue(key, out value) ? Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture) : 0;
		}
	}
}
