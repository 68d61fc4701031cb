/*
 * Reads the launch-site JSON once, when Instance is first read, into a dictionary keyed by id.
 * Sites are then looked up by a number or by a mission's LaunchSiteID, with null for an id the
 * file lacks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MiniJSON;
using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// The launch sites of StreamingAssets/Missions/LaunchSites.json (longitude east and latitude
	/// north in degrees), read on first use.
	/// </summary>
	public class LaunchSitesProvider
	{
		public class LaunchSite
		{
			public int id;
			public double lon;
			public double lat;
		}

		static LaunchSitesProvider instance;

		readonly Dictionary<int, LaunchSite> sites = new Dictionary<int, LaunchSite>();

		public static LaunchSitesProvider Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new LaunchSitesProvider();
				}
				return instance;
			}
		}

		LaunchSitesProvider()
		{
			string path = Path.Combine(Application.streamingAssetsPath, Path.Combine("Missions", "LaunchSites.json"));
			// The file must be a JSON array of objects, each holding id, lon and lat; Convert
			// accepts whatever numeric type the parser returns.
			foreach (Dictionary<string, object> entry in (List<object>)Json.Deserialize(File.ReadAllText(path)))
			{
				var site = new LaunchSite { id = Convert.ToInt32(entry["id"]), lon = Convert.ToDouble(entry["lon"]), lat = Convert.ToDouble(entry["lat"]) };
				// If two entries share an id, the later one replaces the earlier.
				sites[site.id] = site;
			}
		}

		/// <summary>
		/// Null for an unknown id.
		/// </summary>
		public LaunchSite GetLaunchSiteById(int id)
		{
			LaunchSite site;
			return sites.TryGetValue(id, out site) ? site : null;
		}

		public LaunchSite GetLaunchSite(MissionSolarObject mission)
		{
			return GetLaunchSiteById(mission.LaunchSiteID);
		}
	}
}
