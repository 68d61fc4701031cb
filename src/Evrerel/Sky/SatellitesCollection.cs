using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;
using UnityEngine;
using Evrerel.Network;
using Evrerel.Astronomy.Planets.Celestia;

namespace Evrerel.Sky
{
	/// <summary>
	/// The satellite categories of StreamingAssets/Satellites/&lt;name&gt;.json, or of their copies
	/// downloaded from the satellites server: a localized name key and the satellites' mean
	/// elements (epoch as a Julian date, mean motion in revolutions per day, angles in degrees, in
	/// the Earth's mean equator). A satellite the catalogue has no SatelliteObject row for is left
	/// out. Loaded satellites join Objects' satellite lists.
	/// </summary>
	public static class SatellitesCollection
	{
		/// <summary>
		/// Gravitational parameter of the Earth, km³/s².
		/// </summary>
		const double EarthMu = 398600.4418;

		/// <summary>
		/// The categories Objects.Fill loads; the program names them.
		/// </summary>
		public static List<string> priorityCategories = new List<string>();

		/// <summary>
		/// Raised with a category's name when its satellites were (re)loaded.
		/// </summary>
		public static event Action<string> RefreshNeeded;

		static readonly List<SatellitesCategory> categories = new List<SatellitesCategory>();

		static Action pendingSearch;

		static string Folder
		{
			get { return Path.Combine(Application.streamingAssetsPath, "Satellites"); }
		}

		/// <summary>
		/// Where downloaded categories are kept; a file here is read instead of the shipped one.
		/// </summary>
		static string CacheFolder
		{
			get { return Path.Combine(Application.temporaryCachePath, "Satellites"); }
		}

		/// <summary>
		/// This machine's server (stubs/servers) unless the environment variable
		/// SATELLITES_SERVER_URL names another.
		/// </summary>
		static string ServerUrl
		{
			get { return Environment.GetEnvironmentVariable("SATELLITES_SERVER_URL") ?? "http://localhost:8765/satellites/"; }
		}

		/// <summary>
		/// Null when the category is not loaded.
		/// </summary>
		public static SatellitesCategory FindCategory(string name)
		{
			return categories.Find(x => x.name == name);
		}

		/// <summary>
		/// Reads the category unless it is loaded already (reload reads it again); with notify,
		/// RefreshNeeded is raised afterwards.
		/// </summary>
		public static void LoadCategory(string name, bool notify, bool reload)
		{
			SatellitesCategory category = FindCategory(name);
			if (category == null || reload)
			{
				category = ReadCategory(name);
				if (category == null)
				{
					return;
				}
				categories.RemoveAll(x => x.name == name);
				categories.Add(category);
				AddToObjects(category.satellites);
			}
			if (notify && RefreshNeeded != null)
			{
				RefreshNeeded(name);
			}
		}

		/// <summary>
		/// Downloads the category's file from the server into the cache; once it is there the
		/// category is read again from it and the listeners are told. On a failed download the
		/// loaded satellites stay.
		/// </summary>
		public static void SendCategoryRequest(string name)
		{
			DownloadFile.Load(new Uri(ServerUrl + name + ".json"), Path.Combine(CacheFolder, name + ".json"), status =>
			{
				if (status == DownloadFile.DownloadStatus.Complete)
				{
					LoadCategory(name, true, true);
				}
			}, false);
		}

		/// <summary>
		/// A search through every category for satellites whose name or number contains text. The
		/// returned action runs it and hands the result to completion, unless CancelSearch or a
		/// newer search came first.
		/// </summary>
		public static Action FindMore(string text, Action<ICollection<SatelliteSolarObject>> completion)
		{
			Action search = null;
			search = () => {
				if (pendingSearch != search)
				{
					return;
				}
				pendingSearch = null;
				foreach (string file in Directory.GetFiles(Folder, "*.json"))
				{
					LoadCategory(Path.GetFileNameWithoutExtension(file), false, false);
				}
				completion(categories.SelectMany(x => x.satellites)
				           .Where(x => x.name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 || x.idString.Contains(text))
				           .GroupBy(x => x.id).Select(x => x.First()).ToList());
			};
			pendingSearch = search;
			return search;
		}

		public static bool IsSearching()
		{
			return pendingSearch != null;
		}

		public static void CancelSearch()
		{
			pendingSearch = null;
		}

		static SatellitesCategory ReadCategory(string name)
		{
			string path = Path.Combine(CacheFolder, name + ".json");
			if (!File.Exists(path))
			{
				path = Path.Combine(Folder, name + ".json");
			}
			if (!File.Exists(path))
			{
				Debug.LogWarning("No satellite category " + name);
				return null;
			}
			var data = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(path));
			var category = new SatellitesCategory(name, (string)data["localizedName"]);
			foreach (Dictionary<string, object> s in (List<object>)data["satellites"])
			{
				SatelliteObject row = ObjectsDB.GetSatellite(Convert.ToInt32(s["id"]));
				if (row == null)
				{
					continue;
				}
				double period = 1 / Convert.ToDouble(s["meanMotion"]);
				double seconds = period * 86400;
				double a = Math.Pow(EarthMu * seconds * seconds / (4 * Math.PI * Math.PI), 1.0 / 3);
				double e = Convert.ToDouble(s["eccentricity"]);
				var orbit = new EllipticalOrbit(a * (1 - e), e, Convert.ToDouble(s["inclination"]), Convert.ToDouble(s["ascendingNode"]),
				                                Convert.ToDouble(s["argOfPericenter"]), Convert.ToDouble(s["meanAnomaly"]), period, Convert.ToDouble(s["epoch"]));
				category.satellites.Add(new SatelliteSolarObject(row, (string)s["name"], orbit));
			}
			return category;
		}

		/// <summary>
		/// A satellite already in Objects is replaced by the new one of the same number.
		/// </summary>
		static void AddToObjects(List<SatelliteSolarObject> satellites)
		{
			Objects objects = Objects.Instance;
			foreach (SatelliteSolarObject satellite in satellites)
			{
				int index = objects.satellitesID.IndexOf(satellite.id);
				if (index >= 0)
				{
					objects.satellitesObj[index] = satellite;
				}
				else
				{
					objects.satellitesID.Add(satellite.id);
					objects.satellitesObj.Add(satellite);
				}
			}
			objects.UpdateSatellites();
		}
	}
}
