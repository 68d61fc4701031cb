using System.Collections.Generic;
using System.IO;
using System.Linq;
using MiniJSON;
using UnityEngine;

namespace Evrerel.Sky
{
	/// <summary>
	/// The missions and satellites of StreamingAssets/Missions/Missions.json, read on first use.
	/// </summary>
	public class MissionDataProvider
	{
		static MissionDataProvider instance;

		readonly List<MissionData> missions = new List<MissionData>();

		public static MissionDataProvider Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new MissionDataProvider();
				}
				return instance;
			}
		}

		MissionDataProvider()
		{
			string path = Path.Combine(Application.streamingAssetsPath, Path.Combine("Missions", "Missions.json"));
			foreach (Dictionary<string, object> entry in (List<object>)Json.Deserialize(File.ReadAllText(path)))
			{
				missions.Add(new MissionData(entry));
			}
		}

		public IEnumerable<MissionData> AllMissions
		{
			get { return missions; }
		}

		/// <summary>
		/// The entries linked to the object (by its "type-id" key), as a new list; Santa's only while
		/// the sleigh of Objects.FillSanta flies.
		/// </summary>
		public List<MissionData> GetMissionsForObject(SkyObject obj)
		{
			if (obj == null)
			{
				return new List<MissionData>();
			}
			var solar = obj as SolarObject;
			string key = solar != null ? solar.objString : (int)obj.type + "-" + obj.id;
			return missions.Where(x => x.tagLinks.Any(link => link.objID == key) && (x.id != 0 || Objects.Instance.santa != null)).ToList();
		}

		/// <summary>
		/// The icon of the mission or satellite with the object's tag; null for any other object.
		/// </summary>
		public string GetIcon(SkyObject obj)
		{
			MissionData data = missions.FirstOrDefault(x => x.Tag == obj.tag);
			return data != null ? data.Icon : null;
		}

		public bool SatelliteExists(int id)
		{
			return missions.Any(x => x.type == "Satellite" && x.id == id);
		}
	}
}
